/*
 * Records an acceptance of a requisition that carries a comment. ToDTO builds an accepted-message
 * DTO and has the commented base fill in the comment and the shared fields.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionAcceptedEventLog", BaseTypeRelationColumn = "RequisitionCommentedEventLogId")]
public class RequisitionAcceptedEventLog : RequisitionCommentedEventLog
{
    protected override string MergeStatus => _("Accepted By:");

    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new RequisitionAcceptedLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
