/*
 * Plain data contract holding one requisition's state: a creation time, nullable timestamps for
 * later steps, comments, a deadline, update tracking and the two parties involved. It has no
 * behaviour, so any rule linking these fields lives in the code that fills them.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisition {
        public DateTime CreatedDate { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime? EditedAfterSentDate { get; set; }
        public DateTime? RetractedDate { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public DateTime? ExecutedDate { get; set; }
        public string ExecutedComment { get; set; }
        public DateTime? AssessedDate { get; set; }
        /// <summary>
        /// A plain bool defaults to false, so on its own it cannot show whether an assessment was
        /// made.
        /// </summary>
        public bool Approved { get; set; }
        public string AssessedComment { get; set; }
        public DateTime? ReceiverAssessedDate { get; set; }
        public string ReceiverAssessedComment { get; set; }
        public DateTime? Deadline { get; set; }
        public string Description { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        public int UpdateVersion { get; set; }

        public List<string> SelectedRequisitionTypes { get; set; }
        public string SelectedAssessmentForeignTypeTitle { get; set; }

        public int? SelectedReceiverAssessmentForeignTypeId { get; set; }
        public Party ReturnTo { get; set; }
        public Party Executor { get; set; }
    }
}
