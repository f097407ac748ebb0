/*
 * Defines the event-log record stored for an administrator approval process action, and a handler
 * that reads it back. The full constructor passes the transaction id, type and description to
 * EventLogBase. It then fills the executing user, approval process, dossier and template fields
 * and the action. The shorter constructor passes null for both the transaction id and the
 * description. The handler looks up the Started entry for a process. The cancelled and resumed
 * records copy their user, dossier and template details from that entry.
 */
using System;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;

/// <summary>
/// The relation is joined to the base event-log data through the EventLogId column.
/// </summary>
[Relation(RelationName = "AdministratorApprovalActionEventLog", BaseTypeRelationColumn = nameof(EventLogId))]
internal class AdministratorApprovalActionEventLog : EventLogBase
{
    public int ExecutingUserDocId { get; private set; }
    public string ExecutingUserUserName { get; private set; }
    public long StartedApprovalProcessId { get; private set; }
    public long DossierNodeId { get; private set; }
    public string DossierTitle { get; private set; }
    public long StartedApprovalProcessTemplateId { get; private set; }
    public string StartedApprovalProcessTemplateName { get; private set; }
    public ApprovalProcessAction ApprovalAction { get; private set; }

    /// <summary>
    /// Parameterless constructor reserved for GenericHandler; the Obsolete attribute warns any
    /// other caller at compile time.
    /// </summary>
    [Obsolete("For GenericHandler only!")]
    public AdministratorApprovalActionEventLog()
    {
    }

    public AdministratorApprovalActionEventLog(EventLogDTO.EventLogTypes eventLogType, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName, ApprovalProcessAction action)
        : this(null, null, eventLogType, executingUserDocId, executingUserUserName, startedApprovalProcessId, dossierNodeId, dossierTitle, startedApprovalProcessTemplateId, startedApprovalProcessTemplateName, action)
    {
    }

    public AdministratorApprovalActionEventLog(Guid? transactionId, string description, EventLogDTO.EventLogTypes eventLogType, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName, ApprovalProcessAction action)
        : base(transactionId, eventLogType, description)
    {
        ExecutingUserDocId = executingUserDocId;
        ExecutingUserUserName = executingUserUserName;
        StartedApprovalProcessId = startedApprovalProcessId;
        DossierNodeId = dossierNodeId;
        DossierTitle = dossierTitle;
        StartedApprovalProcessTemplateId = startedApprovalProcessTemplateId;
        StartedApprovalProcessTemplateName = startedApprovalProcessTemplateName;
        ApprovalAction = action;
    }
}

internal class AdministratorApprovalActionEventLogHandler : EventLogBaseHandler
{
    private GenericHandler<AdministratorApprovalActionEventLog> Handler { get; }

    public AdministratorApprovalActionEventLogHandler()
    {
        Handler = new GenericHandler<AdministratorApprovalActionEventLog>(this);
    }

    /// <summary>
    /// Returns the first row whose StartedApprovalProcessId matches and whose action is Started, or
    /// null when there is none, so callers must handle a missing start entry.
    /// </summary>
    public AdministratorApprovalActionEventLog GetStartedEventLogFromApprovalProcessId(long approvalProcessId)
    {
        return Handler
            .Read("StartedApprovalProcessId = @param1 AND ApprovalAction = @param2", approvalProcessId, ApprovalProcessAction.Started)
            .FirstOrDefault();
    }
}
