/*
 * A named, typed variable read from XML, whose value may come from a Value attribute or a Value
 * element; PostProcessVariable records the file name after loading.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Xml.Serialization;

    public class FieldsVariableDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("Saved")]
        public bool Saved { get; set; }

        [XmlElement("Value")]
        public string ValueElement;

        [XmlAttribute("Value")]
        public string ValueAttr;

        private string value;
        [XmlIgnore]
        public string Value
        {
            get
            {
                // The attribute wins over the element, and the first read caches that choice; an
                // explicit set replaces it.
                value ??= ValueAttr ?? ValueElement;
                return value;
            }
            set { this.value = value; }
        }

        [XmlIgnore]
        public string FileName { get; set; }

        public virtual void PostProcessVariable(string fileName, string parentRecordType)
        {
            FileName = fileName;
        }
    }
}
