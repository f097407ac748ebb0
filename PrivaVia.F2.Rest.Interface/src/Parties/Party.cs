using Ramone;
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Parties
{
    /// <summary>
    /// A party resource. The subclasses are read through the party codec by their root element
    /// name, which equals the class name.
    /// </summary>
    [XmlRoot("Party", Namespace = "http://privavia.com/casefile/schema/")]
    public class Party : IContextContainer
    {
        public Party()
        {
            Links = new AtomLinkList();
        }

        public long? Id { get; set; }
        public int? PartyNumber { get; set; }
        public string Name { get; set; }
        public string EMail { get; set; }
        public string SynchronizationKey { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    /// <summary>
    /// A party with an identity number (CPR or CVR) and a country.
    /// </summary>
    public class DetailedParty : Party
    {
        public string CVRCPR { get; set; }
        public string CountryCode { get; set; }
    }

    [XmlRoot(ElementName = "Organization", Namespace = "http://privavia.com/casefile/schema/")]
    public class Organization : DetailedParty
    {
    }

    [XmlRoot(ElementName = "External", Namespace = "http://privavia.com/casefile/schema/")]
    public class External : DetailedParty
    {
    }

    [XmlRoot(ElementName = "DistributionList", Namespace = "http://privavia.com/casefile/schema/")]
    public class DistributionList : Party
    {
    }

    /// <summary>
    /// A party with the access it is given, as a supplementary case worker of a matter.
    /// </summary>
    public class AccessPartyItem : PartyItem
    {
        public string Access { get; set; }
    }

    /// <summary>
    /// A security group (party group) as it appears on a case, matter or meeting.
    /// </summary>
    public class PartyGroupItem : IContextContainer
    {
        public PartyGroupItem()
        {
            Links = new AtomLinkList();
        }

        public long? Id { get; set; }
        public string Name { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    /// <summary>
    /// Names a security group for the service, by name, as an XML attribute.
    /// </summary>
    public class PartyGroupReference
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Form fields of a new external party.
    /// </summary>
    public class NewExternalArgs
    {
        public string Name { get; set; }
        public string EMail { get; set; }
        public string CVRCPR { get; set; }
        public int? OrganizationNo { get; set; }
    }

    /// <summary>
    /// Form fields that move a party to another organization.
    /// </summary>
    public class MovePartyArgs
    {
        public int OrganizationNo { get; set; }
    }
}
