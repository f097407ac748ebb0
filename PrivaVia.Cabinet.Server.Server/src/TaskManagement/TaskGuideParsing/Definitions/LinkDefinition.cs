/*
 * Describes a link read from XML as a Title and Url attribute pair.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class LinkDefinition
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("Url")]
        public string Url { get; set; }
    }
}
