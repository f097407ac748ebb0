/*
 * Logs the creation of a reply dossier for a requisition. ToDTO builds its message DTO and hands
 * it to the dossier base, which adds the dossier link and the shared fields.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionCreatedReplyDossierEventLog", BaseTypeRelationColumn = "RequisitionDossierEventLogId")]
public class RequisitionCreatedReplyDossierEventLog : RequisitionDossierEventLog
{
    protected override string MergeStatus => _("Reply dossier created by:");
        
    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new CreatedReplyDossierLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
