/*
 * Refers to a document by its Key, read from an XML attribute of that name.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class DocumentDefinition
    {
        [System.Xml.Serialization.XmlAttribute("Key")]
        public string Key { get; set; }
    }
}
