/*
 * Adds a Localize extension on strings that forwards the text and its format arguments to the
 * default file localizer.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class LocalizationExtensions
    {
        private static LocalizeFormatDelegate _ { get; } = FileLocalizer.Default.Localize;
        public static string Localize(this string str, params string[] args)
        {
            return _(str, args);
        }
    }
}
