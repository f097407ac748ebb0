/*
 * Holds a party number and an organization number read from XML attributes. Because a missing int
 * reads as 0, XmlSerializer sets each Specified flag to show whether that attribute was present.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class NumberPartyDefinition
    {
        [XmlAttribute("PartyNo")]
        public int PartyNo { get; set; }

        [XmlAttribute("OrganizationNo")]
        public int OrganizationNo { get; set; }

        [XmlIgnore]
        public bool PartyNoSpecified { get; set; }

        [XmlIgnore]
        public bool OrganizationNoSpecified { get; set; }
    }
}
