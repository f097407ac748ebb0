/*
 * Plain data snapshot of one requisition, with no behaviour of its own. It holds text, lifecycle
 * timestamps (edited, answered, retracted, accepted, executed, assessed), assessment results, a
 * deadline and the parties involved.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisition
    {
        public long Id { get; set; }
        public string DisplayTitle { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The nullable dates here stay null when no timestamp is assigned. The non-nullable
        /// LastUpdatedDateTime defaults to DateTime.MinValue if it is never set.
        /// </summary>
        public DateTime? EditedAfterSentDate { get; set; }
        public bool AnswerCreated { get; set; }
        public bool AnswerSent { get; set; }
        public DateTime? AnswerSentDate { get; set; }
        public DateTime? RetractedDate { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public DateTime? ExecutedDate { get; set; }
        public string ExecutedComment { get; set; }
        public DateTime? AssessedDate { get; set; }
        public bool Approved { get; set; }
        public string AssessedComment { get; set; }
        public DateTime? ReceiverAssessedDate { get; set; }
        public string ReceiverAssessedComment { get; set; }
        public DateTime? Deadline { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        /// <summary>
        /// The accepted, answered, answer-removed and executed events each carry an int
        /// UpdateVersion of the same name.
        /// </summary>
        public int UpdateVersion { get; set; }

        /// <summary>
        /// Null unless assigned; no default list is created.
        /// </summary>
        public List<string> SelectedRequisitionTypes { get; set; }

        public Enumeration SelectedAssessment { get; set; }

        public int? SelectedReceiverAssessmentTypeId { get; set; }
        public Party ReturnTo { get; set; }
        public Party Executor { get; set; }
    }
}
