using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(ElementName = "Answer", Namespace = "http://privavia.com/casefile/schema/")]
    public class AnswerRequisitionArgs
    {
        /// <summary>
        /// The reply title that is used in answer reply.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The formatted text that composes the answer.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// The sender of the answer.
        /// </summary>
        public Party From { get; set; }

        /// <summary>
        /// An optional set of email addresses (contacts in this case).
        /// </summary>
        public List<Party> CcRecipients { get; set; }

        /// <summary>
        /// The date that the answer is sent to the receiver.
        /// </summary>
        public DateTime AnswerSentDate { get; set; }

        /// <summary>
        /// Must match the current requisition version, or the update is rejected as a conflict.
        /// </summary>
        public int UpdateVersion { get; set; }
    }
}
