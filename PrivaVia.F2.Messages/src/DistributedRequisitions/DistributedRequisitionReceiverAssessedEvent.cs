/*
 * Flat message with public setters for an assessment of a requisition: ids, title, assessed date
 * and comment, an optional assessment type, tokens, a remote URL and an update version.
 */
using PrivaVia.F2.Messages.DistributedRequisitions;
using System;

namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionReceiverAssessedEvent : DistributedRequisitionEvent
    {
        public long RequisitionId { get; set; }
        public string Title { get; set; }
        public long DossierNodeId { get; set; }

        public DateTime AssessedDate { get; set; }
        public string AssessedComment { get; set; }
        /// <summary>
        /// Nullable, so a message may carry no assessment type.
        /// </summary>
        public int? AssessmentEnumTypeId { get; set; }

        public string AuthorizationToken { get; set; }
        public string DischargeToken { get; set; }
        public string RemoteRequisitionUrl { get; set; }

        public int UpdateVersion { get; set; }
    }
}
