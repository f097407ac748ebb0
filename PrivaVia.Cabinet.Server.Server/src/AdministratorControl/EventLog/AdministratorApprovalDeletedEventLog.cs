/*
 * Records an administrator approval process being deleted as an event-log entry. Callers build the
 * entry from the deleting user, the process and its Started entry, then call CreateInDatabase.
 * That call creates a new handler, which passes the entry to GenericHandler and returns the id as
 * a long.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;

[Relation(RelationName = "AdministratorApprovalDeletedEventLog", BaseTypeRelationColumn = nameof(EventLogId))]
internal class AdministratorApprovalDeletedEventLog : AdministratorApprovalActionEventLog
{
    /// <summary>
    /// Expression-bodied, so every access constructs a fresh handler; none is cached between
    /// writes.
    /// </summary>
    private AdministratorApprovalDeletedEventLogHandler Handler => new();

    public int DeletingUserDocId { get; private set; }
    public string DeletingUserUserName { get; private set; }

    [Obsolete("For GenericHandler only!")]
    public AdministratorApprovalDeletedEventLog()
    {
    }

    /// <summary>
    /// Copies the executing user, dossier title and template from the started log. A null started
    /// log gives 0 ids and null names.
    /// </summary>
    public AdministratorApprovalDeletedEventLog(PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes eventLogType, int deletingUserDocId, string deletingUserUserName, long approvalProcessId, long dossierNodeId, AdministratorApprovalActionEventLog startedEventLog)
        : base(null, null, eventLogType, startedEventLog?.ExecutingUserDocId ?? 0, startedEventLog?.ExecutingUserUserName, approvalProcessId, dossierNodeId, startedEventLog?.DossierTitle, startedEventLog?.StartedApprovalProcessTemplateId ?? 0, startedEventLog?.StartedApprovalProcessTemplateName, ApprovalProcessAction.Deleted)
    {
        // The deleting user is kept in its own fields, because the inherited executing-user fields
        // hold the user copied from the started log.
        DeletingUserDocId = deletingUserDocId;
        DeletingUserUserName = deletingUserUserName;
    }

    /// <summary>
    /// Writes through the deleted-event handler and returns the new id.
    /// </summary>
    public virtual long CreateInDatabase()
    {
        return Handler.Create(this);
    }
}

internal class AdministratorApprovalDeletedEventLogHandler : EventLogBaseHandler
{
    private GenericHandler<AdministratorApprovalDeletedEventLog> Handler { get; }

    public AdministratorApprovalDeletedEventLogHandler()
    {
        Handler = new GenericHandler<AdministratorApprovalDeletedEventLog>(this);
    }

    public long Create(AdministratorApprovalDeletedEventLog eventLog)
    {
        // GenericHandler's result is cast explicitly to long before it is returned.
        var id = (long)Handler.Create(eventLog);

        return id;
    }
}
