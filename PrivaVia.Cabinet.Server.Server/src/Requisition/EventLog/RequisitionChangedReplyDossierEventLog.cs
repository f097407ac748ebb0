/*
 * Logs a change to a requisition's reply dossier. ToDTO builds the changed-dossier message DTO and
 * passes it to the dossier base, which sets the dossier link before the shared fields.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionChangedReplyDossierEventLog", BaseTypeRelationColumn = "RequisitionDossierEventLogId")]
public class RequisitionChangedReplyDossierEventLog : RequisitionDossierEventLog
{
    protected override string MergeStatus => _("Reply dossier changed by:");

    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new RequisitionReplyDossierChangedLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
