/*
 * Reads an element's FileName attribute and its inner text into two strings.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TextContentDefinition
    {
        [XmlAttribute("FileName")]
        public string FileName { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
