/*
 * Maps one XML element whose Text attribute carries a short text string.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ShortTextDefinition
    {
        [XmlAttribute]
        public string Text { get; set; }
    }
}
