/*
 * Message with public setters for a sent requisition: ids, dates, parties, type lists, assessment
 * settings, a feature set version and remote REST endpoint fields. No constructor is declared, so
 * no field is required, and unset references stay null.
 */
using PrivaVia.F2.Messages.DistributedRequisitions;
using System;

namespace PrivaVia.F2.Messages.DistributedRequisitions {
    public class DistributedRequisitionSentEvent : DistributedRequisitionEvent {
        public long RequisitionId { get; set; }
        public long DossierNodeId { get; set; }
        public long RequisitionNumber { get; set; }
        public string AuthorityName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a requisition may be sent with no deadline.
        /// </summary>
        public DateTime? Deadline { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime SentDate { get; set; }

        public Party To { get; set; }
        public Party From { get; set; }
        public Party ReturnTo { get; set; }
        public Party[] Contributors { get; set; }

        public string[] RequisitionTypes { get; set; }
        public Enumeration[] ReceiverAssessmentTypes { get; set; }

        public int UpdateVersion { get; set; }

        public AssessmentVisibilityType AssessmentVisibility { get; set; }
        public bool EnableReceiverAssessment { get; set; }

        public int FeatureSetVersion { get; set; }
        public string AuthorizationToken { get; set; }

        public string RemoteF2RestBaseUrl { get; set; }
        public string RemoteClientId { get; set; }
        public string RemoteClientSecret { get; set; }

        /// <summary>
        /// Members take the values 0, 1 and 2 in declaration order, so reordering them changes any
        /// numeric value already stored or sent.
        /// </summary>
        public enum AssessmentVisibilityType {
            Never,
            OnlyForReceiverAndReturnTo,
            Always
        }
    }
}
