/*
 * Localizes enum display names. It first looks up a generated id key and falls back to localizing
 * the raw text, using an ILocalizationService resolved from DependencyContainer on first use and
 * then kept.
 */
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Localization
{
    /// <summary>
    /// Utility class for localizing enumeration display names of a Portal
    /// </summary>
    public static class ModelLocalizationUtility
    {
        private static ILocalizationService _localizationService;

        private static ILocalizationService LocalizationService
        {
            get
            {
                if (_localizationService == null)
                    _localizationService = DependencyContainer.Resolve<ILocalizationService>();
                return _localizationService;
            }
        }

        /// <summary>
        /// Null text returns null with no lookup. The id lookup wins only when it reports a
        /// translation; otherwise the raw text goes through the service, and its Text is returned
        /// whether or not it was translated.
        /// </summary>
        public static string LocalizedEnumDisplayName(string text, string configName, string prefix, string enumName)
        {
            if (text == null)
                return null;

            var localizedText = LocalizationService.Localize(GetId(configName, prefix, enumName, "DisplayName"));

            if (localizedText.IsTranslated)
                return localizedText.Text;

            return LocalizationService.Localize(text).Text;
        }

        /// <summary>
        /// Joins the parts with double underscores and adds the prefix only when it is non-empty.
        /// For example, ('Cfg', 'P', 'Color', 'DisplayName') gives 'Cfg__P__Color__DisplayName',
        /// and an empty or null prefix gives 'Cfg__Color__DisplayName'.
        /// </summary>
        public static string GetId(string configName, string prefix, string propertyName, string attribute)
        {
            if (!string.IsNullOrEmpty(prefix))
                prefix = "__" + prefix;

            return configName + prefix + "__" + propertyName + "__" + attribute;
        }
    }
}
