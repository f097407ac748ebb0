/*
 * Holds a reference to a validation, identified only by its Name attribute.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions
{

    public class ValidationDefinition
    {

        [XmlAttribute("Name")]
        public string Name { get; set; }

    }

}
