/*
 * Immutable pair of localized text and a flag that says whether a translation was found; both are
 * set only in the constructor.
 */
namespace PrivaVia.F2.SelfService.Common.Localization
{
    public class LocalizationResult
    {
        public LocalizationResult(string text, bool isTranslated)
        {
            Text = text;
            IsTranslated = isTranslated;
        }

        public string Text
        {
            get;
        }

        public bool IsTranslated
        {
            get;
        }
    }
}
