/*
 * Defines the security group resource and the form arguments that create a group and add or remove
 * a member by party number. The group is serialized as XML in the casefile schema namespace, with
 * each member written as a Party element and each link as a repeated Link element.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.Rest.Interface.Parties;

namespace PrivaVia.F2.Rest.Interface.SecurityGroups
{
    /// <summary>
    /// A security group with its members.
    /// </summary>
    [XmlRoot("SecurityGroup", Namespace = "http://privavia.com/casefile/schema/")]
    public class SecurityGroupItem : IContextContainer
    {
        /// <summary>
        /// Starts both lists empty, so a group with no members or links reads as empty lists rather
        /// than null.
        /// </summary>
        public SecurityGroupItem()
        {
            Members = new List<PartyItem>();
            Links = new AtomLinkList();
        }

        public long Id { get; set; }
        public string Name { get; set; }

        [XmlArrayItem("Party")]
        public List<PartyItem> Members { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    public class NewSecurityGroupArgs
    {
        public string Name { get; set; }
    }

    public class AddSecurityGroupMemberArgs
    {
        public int PartyNo { get; set; }
    }

    public class RemoveSecurityGroupMemberArgs
    {
        public int PartyNo { get; set; }
    }
}
