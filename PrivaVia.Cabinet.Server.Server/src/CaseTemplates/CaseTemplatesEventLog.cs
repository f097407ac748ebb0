/*
 * Event log entry for case templates, stored in the CaseTemplatesEventLog table and joined to its
 * EventLogBase row through EventLogId.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

[Relation("CaseTemplatesEventLog", BaseTypeRelationColumn = "EventLogId")]
public class CaseTemplatesEventLog : EventLogBase
{
    public CaseTemplatesEventLog()
    {
    }

    /// <summary>
    /// The base constructor gets only the event type, with null for its other two arguments.
    /// </summary>
    public CaseTemplatesEventLog(int? caseTemplateId, EventLogDTO.EventLogTypes logType, string oldTitle, string newTitle) :
        base(null, logType, null)
    {
        CaseTemplateId = caseTemplateId;
        OldCaseTemplateTitle = oldTitle;
        CurrentCaseTemplateTitle = newTitle;
    }

    /// <summary>
    /// Nullable, so that log rows can be kept and unlinked from a template that no longer exists.
    /// </summary>
    public int? CaseTemplateId { get; set; }
    public string? OldCaseTemplateTitle { get; set; }
    public string? CurrentCaseTemplateTitle { get; set; }
}
