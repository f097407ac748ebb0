/*
 * Base for event logs that carry a free-text comment, stored in its own table and joined to the
 * base event log row by RequisitionEventLogId. PopulateDTO adds the comment on top of the base
 * fields, and GetAuxiliaryRows supplies the comment as a single value-column entry.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionCommentedEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
public abstract class RequisitionCommentedEventLog : RequisitionEventLog
{
    public string Comment { get; set; }

    /// <summary>
    /// This overload is chosen when the argument is typed as a commented DTO. It sets Comment first
    /// and then defers to the base PopulateDTO for the shared fields.
    /// </summary>
    public void PopulateDTO(RequisitionCommentedLogMessageDTO eventLog)
    {
        eventLog.Comment = Comment;
        base.PopulateDTO(eventLog);
    }

    public string GetCommentRow()
    {
        return $"<tr>{Comment.ToTableValueColumn()}</tr>";
    }

    protected override IEnumerable<string> GetAuxiliaryRows()
    {
        return Comment.ToTableValueColumn().AsSingleton();
    }
}
