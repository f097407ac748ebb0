/*
 * Defines the event-log record for a resumed approval process, built like the cancelled one but
 * storing the resuming user and the Resumed action. CreateInDatabase uses a handler created on
 * each access and returns its Create result.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;

[Relation(RelationName = "AdministratorApprovalResumedEventLog", BaseTypeRelationColumn = nameof(EventLogId))]
internal class AdministratorApprovalResumedEventLog : AdministratorApprovalActionEventLog
{
    private AdministratorApprovalResumedEventLogHandler Handler => new();

    public int ResumingUserDocId { get; private set; }
    public string ResumingUserUserName { get; private set; }

    [Obsolete("For GenericHandler only!")]
    public AdministratorApprovalResumedEventLog()
    {
    }

    /// <summary>
    /// With a null startedEventLog, the copied ids become 0 and the copied names and title become
    /// null.
    /// </summary>
    public AdministratorApprovalResumedEventLog(PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes eventLogType, int resumingUserDocId, string resumingUserUserName, long approvalProcessId, long dossierNodeId, AdministratorApprovalActionEventLog startedEventLog)
        : base(null, null, eventLogType, startedEventLog?.ExecutingUserDocId ?? 0, startedEventLog?.ExecutingUserUserName, approvalProcessId, dossierNodeId, startedEventLog?.DossierTitle, startedEventLog?.StartedApprovalProcessTemplateId ?? 0, startedEventLog?.StartedApprovalProcessTemplateName, ApprovalProcessAction.Resumed)
    {
        ResumingUserDocId = resumingUserDocId;
        ResumingUserUserName = resumingUserUserName;
    }

    /// <summary>
    /// Returns the id that the handler's Create yields for this record.
    /// </summary>
    public virtual long CreateInDatabase()
    {
        return Handler.Create(this);
    }
}
