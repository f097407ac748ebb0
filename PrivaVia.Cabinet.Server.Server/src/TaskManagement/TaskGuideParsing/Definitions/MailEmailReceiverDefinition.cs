/*
 * Describes a mail receiver given directly by an email address and a display name.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class MailEmailReceiverDefinition
    {
        [XmlAttribute("Email")]
        public string Email { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
