/*
 * Implements ILocalizationService by asking FileLocalizer.Default for a detailed result, then
 * copying its text and its was-localized flag into a new LocalizationResult.
 */
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Localization
{
    public class FileLocalizerService : ILocalizationService
    {
        public LocalizationResult Localize(string text, params object[] args)
        {
            var result = FileLocalizer.Default.LocalizedDetailedResult(text, args);
            return new LocalizationResult(result.Result, result.WasLocalized);
        }
    }
}
