/*
 * Records that a requisition was finished. It is stored in its own relation linked through
 * RequisitionCommentedEventLogId, adds no fields, and maps to the completed log message DTO filled
 * by PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionFinishedEventLog", BaseTypeRelationColumn = "RequisitionCommentedEventLogId")]
    public class RequisitionFinishedEventLog : RequisitionCommentedEventLog {
        protected override string MergeStatus => _("Finished by:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionCompletedLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
