using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Requisition
    {
        public Requisition()
        {
            // Links is set up front so that a requisition read without links still has an empty
            // list.
            Links = new AtomLinkList();
        }

        #region Properties
        /// <summary>
        /// The link id, created when the requisition is created in the receiving F2.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The number that was given to the requisition from the sender.
        /// </summary>
        public long RequisitionNumber { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The introduction text of the requisition, could contain structured info but will most propably be free text. If the inXSLT parameter is specified this text prefix is removed.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The party the answer goes back to.
        /// </summary>
        public Party ReturnTo { get; set; }

        public Party Executor { get; set; }

        /// <summary>
        /// An optional set of email addresses (contacts in this case).
        /// </summary>
        public Party[] ForeignContributors { get; set; }

        /// <summary>
        /// The request creation date  in local time and specified in the requisition.xml.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        
        /// <summary>
        /// Each null date means that step has not happened yet.
        /// </summary>
        public DateTime? Deadline { get; set; }

        public DateTime? SentDate { get; set; }

        public DateTime? EditedAfterSentDate { get; set; }

        public DateTime? AcceptedDate { get; set; }

        public DateTime? CancelledDate { get; set; }

        public DateTime? ExecutedDate { get; set; }

        public string ExecutedComment { get; set; }

        public DateTime? AnsweredDate { get; set; }

        public DateTime? AssessedDate { get; set; }

        public string AssessedComment { get; set; }

        /// <summary>
        /// ReceiverAssessedDate
        /// </summary>
        public DateTime? ReceiverAssessedDate { get; set; }

        /// <summary>
        /// ReceiverAssessedComment
        /// </summary>
        public string ReceiverAssessedComment { get; set; }

        public bool AnswerCreated { get; set; }

        public bool AnswerSent { get; set; }

        /// <summary>
        /// A request can be unapproved in the case of a distinct request is in states newly imported and edited after sent
        /// </summary>
        public bool Approved { get; set; }

        public List<String> SelectedRequisitionTypes { get; set; }

        public string SelectedAssessmentTypeTitle { get; set; }

        /// <summary>
        /// Null means the receiver has not chosen an assessment type.
        /// </summary>
        public int? SelectedReceiverAssessmentTypeId { get; set; }

        /// <summary>
        /// DateTime value when the record was last edited in F2.
        /// </summary>
        public DateTime LastUpdatedDateTime { get; set; }

        /// <summary>
        /// UpdateVersion recieved from the sending F2.
        /// </summary>
        public int UpdateVersion { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        #endregion
    }
}
