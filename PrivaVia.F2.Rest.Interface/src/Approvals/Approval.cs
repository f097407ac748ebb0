/*
 * Approval record as exchanged in XML under the casefile schema namespace, implementing Ramone's
 * IContextContainer. The constructor creates its Links list, and the responsible party and comment
 * travel together as a nested ResponsibleDetails element.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using PrivaVia.F2.Rest.Interface.Meta;
using PrivaVia.F2.Rest.Interface.Parties;
using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Approvals
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Approval : IContextContainer
    {
        /// <summary>
        /// Known values for Status; Status itself is a plain string and nothing here restricts it
        /// to these four.
        /// </summary>
        public const string Status_Created = "Created";
        public const string Status_InProgress = "InProgress";
        public const string Status_Approved = "Approved";
        public const string Status_Cancelled = "Cancelled";

        public long Id { get; set; }
        public long MatterId { get; set; }
        public Enumeration ApprovalType { get; set; }
        public DateTime? Deadline { get; set; }
        public bool Urgent { get; set; }
        public string Text { get; set; }
        public ResponsibleDetails Responsible { get; set; }
        /// <summary>
        /// Non-nullable, so it reads as DateTime.MinValue when absent, unlike the optional started
        /// and finished dates.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime? StartedDate { get; set; }
        public DateTime? FinishedDate { get; set; }
        public string Status { get; set; }
        public string StatusDetails { get; set; }
        public string StatusDescription { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public Approval()
        {
            Links = new AtomLinkList();
        }

        public class ResponsibleDetails{
            public PartyItem Party { get; set; }
            public string Comment { get; set; }
        }

    }
}
