/*
 * Records a receiver assessment directly on the base relation, linked through
 * RequisitionEventLogId. With no extra fields, its DTO gets only the username and submission date
 * from the base PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionReceiverAssessedEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
    public class RequisitionReceiverAssessedEventLog : RequisitionEventLog {
        protected override string MergeStatus => _("Receiver assessed by:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionReceiverAssessedLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
