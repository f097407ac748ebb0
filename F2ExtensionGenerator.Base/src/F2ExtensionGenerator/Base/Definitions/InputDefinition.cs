/*
 * Pairs a ServiceParameter attribute with a field name taken from the element's own text.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions
{

    public class InputDefinition
    {

        [XmlAttribute("ServiceParameter")]
        public string ServiceParameter { get; set; }

        [XmlText]
        public string FieldName { get; set; }

    }

}
