/*
 * Records that a reply dossier was approved. It is stored in its own relation linked through
 * RequisitionDossierEventLogId, adds no fields, and maps to the reply-dossier-approved DTO filled
 * by PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionReplyDossierApprovedEventLog", BaseTypeRelationColumn = "RequisitionDossierEventLogId")]
    public class RequisitionReplyDossierApprovedEventLog : RequisitionDossierEventLog {
        protected override string MergeStatus => _("Reply dossier approved by:");

        public override RequisitionLogMessageBaseDTO ToDTO() {
            var eventLog = new RequisitionReplyDossierApprovedLogMessageDTO();
            PopulateDTO(eventLog);
            return eventLog;
        }
    }
}
