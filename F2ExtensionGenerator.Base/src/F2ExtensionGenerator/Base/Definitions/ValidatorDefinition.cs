/*
 * Forms the named validator base; XmlInclude registers the inline subtype so serialization can
 * handle it polymorphically.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions
{

    [XmlInclude(typeof(InlineValidatorDefinition))]
    public class ValidatorDefinition
    {

        [XmlAttribute("Name")]
        public string Name { get; set; }

    }

}
