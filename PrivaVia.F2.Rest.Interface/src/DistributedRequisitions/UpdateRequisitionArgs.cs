/*
 * Input for updating a requisition's description, dates, comments, flags and selected types; it
 * has no XmlRoot, so its root namespace depends on the serializer.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    public class UpdateRequisitionArgs
    {
        public string Description { get; set; }
        public Party ReturnTo { get; set; }
        public DateTime? Deadline { get; set; }
        public DateTime? EditedAfterSentDate { get; set; }

        public DateTime? AcceptedDate { get; set; }
        public DateTime? CancelledDate { get; set; }
        public DateTime? ExecutedDate { get; set; }
        public string ExecutedComment { get; set; }

        public DateTime? AnswerSentDate { get; set; }
        public DateTime? AssessedDate { get; set; }
        public string AssessedComment { get; set; }
        public DateTime? ReceiverAssessedDate { get; set; }
        public string ReceiverAssessedComment { get; set; }

        /// <summary>
        /// These flags, LastUpdatedDateTime and UpdateVersion are non-nullable, so an unset value
        /// is sent as false, DateTime.MinValue or 0 and cannot be told apart from a real one.
        /// </summary>
        public bool AnswerCreated { get; set; }
        public bool AnswerSent { get; set; }
        public bool Approved { get; set; }
        public List<string> SelectedRequisitionTypes { get; set; }
        public string SelectedAssessmentTypeTitle { get; set; }
        public int? SelectedReceiverAssessmentTypeId { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        public string Reason { get; set; }
        public int UpdateVersion { get; set; }
    }
}
