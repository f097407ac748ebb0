/*
 * Models a meeting as returned by the REST interface, together with the body used to create one.
 * Meeting holds resolved values: a Category Enumeration and PartyItem lists. NewMeetingArgs refers
 * to the same things through string codes and PartyReference lookups. Both are plain serializer
 * property bags.
 */
using PrivaVia.F2.Rest.Interface.Meta;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Meetings
{
    [XmlRootAttribute(Namespace = "http://privavia.com/casefile/schema/")]
    public class Meeting : IContextContainer
    {
        /// <summary>
        /// Only Links is created, so Participants, Stakeholders and SecurityGroups stay null until
        /// they are set or read from XML.
        /// </summary>
        public Meeting()
        {
            Links = new AtomLinkList();
        }

        public long Id { get; set; }

        public string MeetingNumber { get; set; }
        public string Title { get; set; }
        public Enumeration Category { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// The four time bounds are non-nullable DateTime values, so they are always serialized, as
        /// DateTime.MinValue when unset.
        /// </summary>
        public DateTime MeetingStart { get; set; }
        public DateTime MeetingEnd { get; set; }
        public DateTime VisibilityStart { get; set; }
        public DateTime VisibilityEnd { get; set; }
        /// <summary>
        /// Participants and Stakeholders both use Party as the item name; the wrapper element named
        /// after each property keeps the two lists apart.
        /// </summary>
        [XmlArrayItem("Party")]
        public List<PartyItem> Participants { get; set; }
        [XmlArrayItem("Party")]
        public List<PartyItem> Stakeholders { get; set; }
        [XmlArrayItem("PartyGroup")]
        public List<PartyGroupItem> SecurityGroups { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    [XmlRootAttribute(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewMeetingArgs
    {
        public string Title { get; set; }
        /// <summary>
        /// Category is a code string here, compared with the Enumeration object on Meeting.
        /// </summary>
        public string Category { get; set; }
        public bool Active { get; set; }
        public string Description { get; set; }
        public DateTime MeetingStart { get; set; }
        public DateTime MeetingEnd { get; set; }
        public DateTime VisibilityStart { get; set; }
        public DateTime VisibilityEnd { get; set; }
        public List<PartyReference> Participants { get; set; }
        public List<PartyReference> Stakeholders { get; set; }
        public List<PartyGroupReference> SecurityGroups { get; set; }

        /// <summary>
        /// A single KeywordCode and a KeywordCodes list are separate elements; nothing in this
        /// class merges them.
        /// </summary>
        public string KeywordCode { get; set; }

        public List<string> KeywordCodes { get; set; }
        public string JournalPlanCode { get; set; }
        public string DeletionActionCode { get; set; }
        public string ProcessInstructionCode { get; set; }
    }
}
