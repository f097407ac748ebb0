/*
 * Defines how parties are described on the interface. PartyItem is the resolved party embedded in
 * other records, PartyList is a polymorphic listing, SubParties is a titled set of PartyItems, and
 * Team and User are concrete party kinds. PartyReference is the lookup form that callers send
 * instead, with every value written as an XML attribute. Its static factories each fill one
 * combination of lookup keys, such as contact, name and e-mail, party number or login, optionally
 * narrowed by organization number.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Parties
{
    /// <summary>
    /// PartyItem has no XmlRoot, so it is written under whatever element name the containing
    /// property or list item gives it, such as Sender or Receiver.
    /// </summary>
    public class PartyItem : IContextContainer
    {
        public PartyItem()
        {
            Links = new AtomLinkList();
        }

        public string Name { get; set; }
        public string EMail { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Id and PartyNumber are both nullable, so a party may arrive with either, both or
        /// neither.
        /// </summary>
        public long? Id { get; set; }
        public int? PartyNumber { get; set; }
        public string SynchronizationKey { get; set; }
        public string CPRCVR { get; set; }
        public string CVR_P { get; set; }
    }

    /// <summary>
    /// The root element is Parties, and Items gets a wrapper element named after the property.
    /// </summary>
    [XmlRootAttribute("Parties", Namespace = "http://privavia.com/casefile/schema/")]
    public class PartyList : IContextContainer
    {
        public PartyList()
        {
            Items = new List<Party>();
            Links = new AtomLinkList();
        }

        /// <summary>
        /// On reading, each item element name selects the concrete type; for example, a User
        /// element becomes a User. On writing, the runtime type picks the element name. A further
        /// Party subclass would need its own entry here before it can appear in the list.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Party", typeof(Party))]
        [XmlArrayItem("User", typeof(User))]
        [XmlArrayItem("Organization", typeof(Organization))]
        [XmlArrayItem("External", typeof(External))]
        [XmlArrayItem("DistributionList", typeof(DistributionList))]
        [XmlArrayItem("Team", typeof(Team))]
        public List<Party> Items { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

    }

    /// <summary>
    /// Every property is an XML attribute, so a reference is one element whose attributes hold the
    /// chosen lookup values. Null strings are left out, while PickFirstMatch, a plain bool, is
    /// written even when it is false.
    /// </summary>
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class PartyReference
    {
        [XmlAttribute("Contact")]
        public string Contact { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("EMail")]
        public string EMail { get; set; }
        [XmlAttribute("PartyNo")]
        public int? PartyNo { get; set; }
        [XmlAttribute("OrganizationNo")]
        public int? OrganizationNo { get; set; }
        [XmlAttribute("Login")]
        public string Login { get; set; }
        [XmlAttribute("PickFirstMatch")]
        public bool PickFirstMatch { get; set; }
        [XmlAttribute("PartyType")]
        public string PartyType { get; set; }

        [XmlAttribute("Access")]
        public string Access { get; set; }
        /// <summary>
        /// The factories differ only in which keys they fill; any property a factory does not touch
        /// keeps its default of null or false.
        /// </summary>
        public static PartyReference FromContact(string contact, int? organizationNo = null)
            => new PartyReference { Contact = contact, OrganizationNo = organizationNo };

        public static PartyReference FromNameEMail(string name, string email, int? organizationNo = null)
            => new PartyReference { Name = name, EMail = email, OrganizationNo = organizationNo };

        public static PartyReference FromName(string name)
           => new PartyReference { Name = name };

        public static PartyReference FromPartyNumber(int partyNo, bool pickFirstMatch = false)
        {
            return new PartyReference
            {
                PartyNo = partyNo,
                PickFirstMatch = pickFirstMatch
            };
        }
        /// <summary>
        /// In the long overloads, the party number is narrowed to int by an explicit cast before it
        /// is stored in PartyNo; for example, 42L becomes 42.
        /// </summary>
        public static PartyReference FromPartyNumber(long partyNo, string partyType, bool pickFirstMatch = false)
        {
            return new PartyReference
            {
                PartyNo = (int)partyNo,
                PartyType = partyType,
                PickFirstMatch = pickFirstMatch
            };
        }

        /// <summary>
        /// Sets only PartyNo and Access. PickFirstMatch stays false and no organization is
        /// attached. The parameter named Access is copied into the property of the same name.
        /// </summary>
        public static PartyReference FromPartyNumberWithAccess(long partyNo, string Access = null)
        {
            return new PartyReference
            {
                PartyNo = (int)partyNo,
                Access = Access
            };
        }
        public static PartyReference FromPartyNumber(int partyNo, int? organizationNo, bool pickFirstMatch = false)
        {
            return new PartyReference
            {
                PartyNo = partyNo,
                OrganizationNo = organizationNo,
                PickFirstMatch = pickFirstMatch
            };
        }
        /// <summary>
        /// A null organization number is passed through and simply left out of the XML.
        /// </summary>
        public static PartyReference FromPartyNumber(long partyNo, long? organizationNo, bool pickFirstMatch = false)
        {
            // The (int?) cast keeps null as null and narrows a present value, so an organization
            // number of 7L becomes 7.
            return new PartyReference
            {
                PartyNo = (int)partyNo,
                OrganizationNo = (int?)organizationNo,
                PickFirstMatch = pickFirstMatch
            };
        }
        /// <summary>
        /// Same as the overload above, with PartyType added; a null organization number is left out
        /// here too.
        /// </summary>
        public static PartyReference FromPartyNumber(long partyNo, long? organizationNo, string partyType, bool pickFirstMatch = false)
        {
            return new PartyReference
            {
                PartyNo = (int)partyNo,
                OrganizationNo = (int?)organizationNo,
                PartyType = partyType,
                PickFirstMatch = pickFirstMatch
            };
        }
        /// <summary>
        /// As in the long overloads, a null organization number is passed through and simply left
        /// out of the XML.
        /// </summary>
        public static PartyReference FromPartyNumber(int partyNo, int? organizationNo, string partyType, bool pickFirstMatch = false)
        {
            return new PartyReference
            {
                PartyNo = partyNo,
                OrganizationNo = organizationNo,
                PartyType = partyType,
                PickFirstMatch = pickFirstMatch
            };
        }

        /// <summary>
        /// Fills only Login and OrganizationNo, leaving the number and name keys null.
        /// </summary>
        public static PartyReference FromLogin(string login, int? organizationNo = null)
            => new PartyReference { Login = login, OrganizationNo = organizationNo };
    }

    [XmlRoot("SubParties", Namespace = "http://privavia.com/casefile/schema/")]
    public class SubParties : IContextContainer
    {
        /// <summary>
        /// Both collections are created here, so a new instance can be filled with Add at once.
        /// </summary>
        public SubParties()
        {
            Items = new List<PartyItem>();
            Links = new AtomLinkList();
        }

        /// <summary>
        /// Title is a public field rather than a property, but the serializer still writes it as an
        /// element.
        /// </summary>
        public string Title;
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
        [XmlArrayItem("Party")]
        public List<PartyItem> Items { get; set; }
    }

    /// <summary>
    /// Team adds no members over Party; PartyList maps Team elements to this type.
    /// </summary>
    [XmlRoot(ElementName = "Team", Namespace = "http://privavia.com/casefile/schema/")]
    public class Team : Party
    {
    }

    /// <summary>
    /// User extends DetailedParty with its organization, as a resolved PartyItem, and its initials.
    /// </summary>
    [XmlRoot(ElementName = "User", DataType = "PrivaVia.F2.Rest.Interface.Parties.User", Namespace = "http://privavia.com/casefile/schema/")]
    public class User : DetailedParty
    {
        public PartyItem Organization { get; set; }
        public string Initials { get; set; }
    }
}
