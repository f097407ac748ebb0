/*
 * Holds one language entry whose Key and Title are both read from XML attributes.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions
{

    public class LanguageDefinition
    {
        
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

    }

}
