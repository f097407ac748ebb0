/*
 * Records that an execution comment was saved, in its own relation linked through
 * RequisitionCommentedEventLogId. The merge data selects entries of exactly this class to build
 * its execution comment rows and comment text.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionSaveExecutionCommentEventLog", BaseTypeRelationColumn = "RequisitionCommentedEventLogId")]
    public class RequisitionSaveExecutionCommentEventLog : RequisitionCommentedEventLog {
        protected override string MergeStatus => _("Execution comment saved by:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionSaveExecutionCommentLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
