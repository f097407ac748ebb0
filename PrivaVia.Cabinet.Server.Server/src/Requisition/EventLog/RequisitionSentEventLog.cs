/*
 * Records that a requisition was sent, as a node-party event log that may hold a new responsible's
 * id. The DTO only carries whether that id is present: SetNewResponsible is true when it has a
 * value, and the id itself isn't copied.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionSentEventLog", BaseTypeRelationColumn = "RequisitionNodePartyEventLogId")]
    public class RequisitionSentEventLog : RequisitionNodePartyEventLog {
        protected override string MergeStatus => _("Sent By:");

        public int? NewResponsibleDocId { get; set; }

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionSendLogMessageDTO { SetNewResponsible = NewResponsibleDocId.HasValue };
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
