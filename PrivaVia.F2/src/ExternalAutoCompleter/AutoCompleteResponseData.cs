/*
 * Shape of an autocomplete response for XmlSerializer: a Response root in the namespace set on
 * XmlRoot, holding a success flag, a message, and Items, each with display text, a value and named
 * Outputs.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.ExternalAutoCompleter
{
    [XmlRoot("Response", Namespace="http://privavia.com/selfservice/schema/")]
    public class AutoCompleteResponseData
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        [XmlArray("Items"), XmlArrayItem("Item")]
        public ItemData[] Items { get; set; }

        public class ItemData
        {
            public string Display { get; set; }
            public string Value { get; set; }

            [XmlArray("Outputs"), XmlArrayItem("Output")]
            public FieldData[] Outputs { get; set; }
        }

        public class FieldData
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
