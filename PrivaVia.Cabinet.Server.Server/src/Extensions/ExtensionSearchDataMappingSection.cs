using System.Configuration;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionSearchDataMappingSection : ConfigurationSection
    {
        /// <summary>
        /// Loads then extensionSearchDataMapping section from web/app.config and returns it.
        /// </summary>
        /// <returns>Returns the config section or an empty section if it does not exist.</returns>
        public static ExtensionSearchDataMappingSection GetConfig()
        {
            // A missing section yields an empty instance, so callers need no null check.
            return (ExtensionSearchDataMappingSection)ConfigurationManager.GetSection("extensionSearchDataMapping") ?? new ExtensionSearchDataMappingSection();
        }

        /// <summary>
        /// Each child element is named "ColumnMapping" under the &lt;Case&gt; and &lt;Dossier&gt;
        /// elements.
        /// </summary>
        [ConfigurationProperty("Case")]
        [ConfigurationCollection(typeof(ColumnMappingCollection), AddItemName = "ColumnMapping")]
        public ColumnMappingCollection CaseMappings => (ColumnMappingCollection)base["Case"];

        [ConfigurationProperty("Dossier")]
        [ConfigurationCollection(typeof(ColumnMappingCollection), AddItemName = "ColumnMapping")]
        public ColumnMappingCollection DossierMappings => (ColumnMappingCollection)base["Dossier"];
    }
}
