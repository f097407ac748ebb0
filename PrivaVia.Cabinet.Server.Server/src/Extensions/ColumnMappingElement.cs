/*
 * Exposes one ColumnMapping configuration entry as read-only typed properties, each reading its
 * attribute from the element's property bag.
 */
using System.Configuration;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ColumnMappingElement : ConfigurationElement
    {
        [ConfigurationProperty("ProcessName", IsRequired = true)]
        public string ProcessName => this["ProcessName"] as string;

        [ConfigurationProperty("ColumnName", IsRequired = true)]
        public string ColumnName => this["ColumnName"] as string;

        [ConfigurationProperty("Title")]
        public string Title => this["Title"] as string;

        /// <summary>
        /// Required, so a missing attribute fails when configuration loads; the search data handler
        /// then accepts only 1 to 10 for String fields and 1 to 5 for other types.
        /// </summary>
        [ConfigurationProperty("FieldNumber", IsRequired = true)]
        public int FieldNumber => (int) this["FieldNumber"];

        [ConfigurationProperty("FieldType", IsRequired = true)]
        public string FieldType => (string)this["FieldType"];

        [ConfigurationProperty("EnumTypeId")]
        public string EnumTypeId => this["EnumTypeId"] as string;
        
        [ConfigurationProperty("ExternalIdForEnum")]
        public bool ExternalIdForEnum => this["ExternalIdForEnum"] is bool externalIdForEnum ? externalIdForEnum : false;

        [ConfigurationProperty("DataTemplate")]
        public string DataTemplate => this["DataTemplate"] as string;
    }
}
