/*
 * Holds minimum and maximum string lengths read from XML attributes, kept as unparsed strings,
 * with a copy constructor.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    public class StringLengthDefinition
    {
        [XmlAttribute("Min")]
        public string Min { get; set; }
        [XmlAttribute("Max")]
        public string Max { get; set; }

        public StringLengthDefinition()
        {
        }

        public StringLengthDefinition(StringLengthDefinition src)
        {
            Min = src.Min;
            Max = src.Max;
        }
    }
}
