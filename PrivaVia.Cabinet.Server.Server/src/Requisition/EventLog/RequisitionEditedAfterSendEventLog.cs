/*
 * Logs that a requisition was changed after it had been sent. ToDTO creates the edited-after-send
 * message DTO and fills it through the base PopulateDTO without adding any fields.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionEditedAfterSendEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
public class RequisitionEditedAfterSendEventLog : RequisitionEventLog
{
    protected override string MergeStatus => _("Changed after being sent by:");

    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new RequisitionEditedAfterSendLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
