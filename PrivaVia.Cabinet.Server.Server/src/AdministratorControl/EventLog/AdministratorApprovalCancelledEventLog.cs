/*
 * Defines the event-log record for a cancelled approval process and the handler that inserts it.
 * The constructor takes the cancelling user's id and name, and copies the executing user, dossier
 * title and template from the process's Started log. The action is always stored as Cancelled.
 * CreateInDatabase passes the instance to a fresh handler and returns the new row id.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;

[Relation(RelationName = "AdministratorApprovalCancelledEventLog", BaseTypeRelationColumn = nameof(EventLogId))]
internal class AdministratorApprovalCancelledEventLog : AdministratorApprovalActionEventLog
{
    /// <summary>
    /// A new handler is built on every access, so each CreateInDatabase call gets its own
    /// GenericHandler.
    /// </summary>
    private AdministratorApprovalCancelledEventLogHandler Handler => new();

    public int CancellingUserDocId { get; private set; }
    public string CancellingUserUserName { get; private set; }

    [Obsolete("For GenericHandler only!")]
    public AdministratorApprovalCancelledEventLog()
    {
    }

    /// <summary>
    /// If startedEventLog is null, the copied ids fall back to 0 and the copied names and title to
    /// null; the approval process id and dossier id always come from the caller.
    /// </summary>
    public AdministratorApprovalCancelledEventLog(PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes eventLogType, int cancellingUserDocId, string cancellingUserUserName, long approvalProcessId, long dossierNodeId, AdministratorApprovalActionEventLog startedEventLog)
        : base(null, null, eventLogType, startedEventLog?.ExecutingUserDocId ?? 0, startedEventLog?.ExecutingUserUserName, approvalProcessId, dossierNodeId, startedEventLog?.DossierTitle, startedEventLog?.StartedApprovalProcessTemplateId ?? 0, startedEventLog?.StartedApprovalProcessTemplateName, ApprovalProcessAction.Cancelled)
    {
        CancellingUserDocId = cancellingUserDocId;
        CancellingUserUserName = cancellingUserUserName;
    }

    public virtual long CreateInDatabase()
    {
        return Handler.Create(this);
    }
}

internal class AdministratorApprovalCancelledEventLogHandler : EventLogBaseHandler
{
    private GenericHandler<AdministratorApprovalCancelledEventLog> Handler { get; }

    public AdministratorApprovalCancelledEventLogHandler()
    {
        Handler = new GenericHandler<AdministratorApprovalCancelledEventLog>(this);
    }

    public long Create(AdministratorApprovalCancelledEventLog eventLog)
    {
        var id = (long)Handler.Create(eventLog);

        return id;
    }
}
