/*
 * Records an executor change as a node-party event log with a free-text Comment, in its own
 * relation linked through RequisitionNodePartyEventLogId. ToDTO sets the comment first and then
 * lets PopulateDTO fill the remaining fields.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionExecutorChangedEventLog", BaseTypeRelationColumn = "RequisitionNodePartyEventLogId")]
    public class RequisitionExecutorChangedEventLog : RequisitionNodePartyEventLog {
        protected override string MergeStatus => _("Executor changed by:");

        public string Comment { get; set; }

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionExecutorChangedLogMessageDTO { Comment = Comment };
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
