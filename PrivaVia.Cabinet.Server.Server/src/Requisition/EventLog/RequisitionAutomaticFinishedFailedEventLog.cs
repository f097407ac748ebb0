/*
 * Logs that an automatic finish of a requisition failed, with a comment attached through the
 * commented base. ToDTO creates the failure message DTO, and PopulateDTO copies the comment and
 * the base fields into it.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionAutomaticFinishedFailedEventLog", BaseTypeRelationColumn = "RequisitionCommentedEventLogId")]
public class RequisitionAutomaticFinishedFailedEventLog : RequisitionCommentedEventLog
{
    protected override string MergeStatus => _("Finish aotumatically failed");

    public override RequisitionLogMessageBaseDTO ToDTO()
    {
        var eventLog = new RequisitionAutomaticFinishedFailedLogMessageDTO();
        PopulateDTO(eventLog);
        return eventLog;
    }
}
