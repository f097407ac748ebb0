/*
 * Describes a mail receiver given by a case party item key.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class MailCasePartyReceiverDefinition
    {
        [XmlAttribute("CasePartyItemKey")]
        public string CasePartyItemKey { get; set; }

        [XmlAttribute("Required")]
        public bool Required { get; set; }

        /// <summary>
        /// XmlSerializer sets this when the Required attribute is present, which tells an omitted
        /// attribute apart from false.
        /// </summary>
        [XmlIgnore]
        public bool RequiredSpecified { get; set; }
    }
}
