/*
 * Records an acceptance with no comment, so it derives straight from the base event log rather
 * than the commented one. ToDTO creates the matching message DTO and fills it through the base
 * PopulateDTO.
 */
using System.Data.SqlClient;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionAcceptedWithoutCommentEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
public class RequisitionAcceptedWithoutCommentEventLog : RequisitionEventLog
{
    protected override string MergeStatus => _("Accepted without comment by:");

    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new RequisitionAcceptedWithoutCommentLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
