/*
 * Contract for localizing a text with optional format arguments, returning the text plus a
 * translated flag.
 */
namespace PrivaVia.F2.SelfService.Common.Localization
{
    public interface ILocalizationService
    {
        LocalizationResult Localize(string text, params object[] args);
    }
}
