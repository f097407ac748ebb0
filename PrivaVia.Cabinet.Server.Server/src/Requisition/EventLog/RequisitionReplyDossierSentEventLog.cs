/*
 * Records that a reply dossier was sent. It is stored in its own relation linked through
 * RequisitionDossierEventLogId, adds no fields, and maps to the reply-dossier-sent DTO filled by
 * PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionReplyDossierSentEventLog", BaseTypeRelationColumn = "RequisitionDossierEventLogId")]
    public class RequisitionReplyDossierSentEventLog : RequisitionDossierEventLog {
        protected override string MergeStatus => _("Reply dossier sent by:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionReplyDossierSentLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
