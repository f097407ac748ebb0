/*
 * Records that a reply dossier was removed. It is stored in its own relation linked through
 * RequisitionDossierEventLogId, adds no fields, and maps to the reply-dossier-removed DTO filled
 * by PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionRemovedReplyDossierEventLog", BaseTypeRelationColumn = "RequisitionDossierEventLogId")]
    public class RequisitionRemovedReplyDossierEventLog : RequisitionDossierEventLog {
        protected override string MergeStatus => _("Reply dossier removed by:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionReplyDossierRemovedLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
