/*
 * Logs the creation of a requisition. ToDTO makes the created-message DTO and lets the base
 * PopulateDTO fill the shared fields, with no extra data of its own.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionCreatedEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
public class RequisitionCreatedEventLog : RequisitionEventLog
{
    protected override string MergeStatus => _("Requisition created by:");
        
    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new RequisitionCreatedLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
