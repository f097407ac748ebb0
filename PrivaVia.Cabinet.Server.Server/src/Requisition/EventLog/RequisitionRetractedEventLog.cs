/*
 * Records that a requisition was retracted. It is stored in its own relation linked through
 * RequisitionCommentedEventLogId, adds no fields, and maps to the retracted DTO filled by
 * PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionRetractedEventLog", BaseTypeRelationColumn = "RequisitionCommentedEventLogId")]
    public class RequisitionRetractedEventLog : RequisitionCommentedEventLog {
        protected override string MergeStatus => _("Retracted By:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionRetractedLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
