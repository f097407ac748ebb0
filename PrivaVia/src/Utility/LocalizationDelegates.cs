/*
 * Delegates that localize text with format arguments, the second one for an explicit language.
 */
namespace PrivaVia.Utility
{
	public delegate string LocalizeFormatDelegate(string input, params object[] args);
	public delegate string LocalizeLanguageDelegate(Localization.Models.LanguageIdentifier language, string text, params object[] args);
}
