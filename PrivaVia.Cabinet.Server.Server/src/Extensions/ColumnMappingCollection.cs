/*
 * Holds ColumnMapping configuration entries as a collection, creating each entry as a
 * ColumnMappingElement and keying it by process, column and field number.
 */
using System.Configuration;

namespace PrivaVia.Cabinet.Server.Server.Extensions {
    public class ColumnMappingCollection : ConfigurationElementCollection
    {
        public ColumnMappingElement this[int index]
        {
            get => BaseGet(index) as ColumnMappingElement;
            // Replaces the entry at index by removing any existing one first, then inserting value
            // at the same position.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ColumnMappingElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var columnMappingElement = (ColumnMappingElement)element;
            // The key joins three values with colons: ProcessName "Case", ColumnName "Title" and
            // FieldNumber 2 give "Case:Title:2", so entries that match on all three share one key.
            return $"{columnMappingElement.ProcessName}:{columnMappingElement.ColumnName}:{columnMappingElement.FieldNumber}";
        }
    }
}
