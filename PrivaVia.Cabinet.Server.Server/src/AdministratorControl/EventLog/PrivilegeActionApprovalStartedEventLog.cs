/*
 * Records the start of an approval process that would add or remove a privilege for a group, and
 * provides the handler that stores it. The record adds the privilege type, optional trust and
 * group ids, and their names to the shared administrator-approval fields. CreateInDatabase passes
 * the record to a newly built handler that wraps a generic handler for this type.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	/// <summary>
	/// The event for an approval process in which an administrator wants to add or remove a privilege from a group.
	/// </summary>
	[Relation(RelationName = "PrivilegeActionApprovalTemplateStartedEventLog", BaseTypeRelationColumn = "EventLogId")]
	class PrivilegeActionApprovalTemplateStartedEventLog : AdministratorApprovalActionEventLog
	{
		private PrivilegeActionApprovalTemplateStartedEventLogHandler Handler { get { return new PrivilegeActionApprovalTemplateStartedEventLogHandler(); } }
		public PrivilegeTypeType Privilege { get; private set; }
		/// <summary>
		/// The trust and group ids are nullable and stored separately from their names, so a record
		/// can keep a name even when no id is given.
		/// </summary>
		public int? TrustId { get; private set; }
		public string TrustName { get; private set; }
		public int? GroupId { get; private set; }
		public string GroupName { get; private set; }

#pragma warning disable CS0612 // Obsolete is maintained for internal use by the Generic Handler
		[Obsolete("For GenericHandler only!")]
		public PrivilegeActionApprovalTemplateStartedEventLog() {}
		/// <summary>
		/// The base receives null for the transaction id and description and always
		/// ApprovalProcessAction.Started. The event-log type comes from the caller.
		/// </summary>
		public PrivilegeActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes eventLogType, PrivilegeTypeType privilege, int? trustId, string trustName, int? groupId, string groupName, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName)
			: base(null, null, eventLogType, executingUserDocId, executingUserUserName, startedApprovalProcessId, dossierNodeId, dossierTitle, startedApprovalProcessTemplateId, startedApprovalProcessTemplateName, ApprovalProcessAction.Started)
		{
			Privilege = privilege;
			TrustId = trustId;
			TrustName = trustName;
			GroupId = groupId;
			GroupName = groupName;
		}
#pragma warning restore CS0612

		/// <summary>
		/// Virtual, so a derived record can supply its own way of being saved.
		/// </summary>
		public virtual long CreateInDatabase()
		{
			return this.Handler.Create(this);
		}
	}

	class PrivilegeActionApprovalTemplateStartedEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<PrivilegeActionApprovalTemplateStartedEventLog> Handler { get; }
		public PrivilegeActionApprovalTemplateStartedEventLogHandler()
		{
			Handler = new GenericHandler<PrivilegeActionApprovalTemplateStartedEventLog>(this);
		}

		public long Create(PrivilegeActionApprovalTemplateStartedEventLog eventLog) => (long)Handler.Create(eventLog);
	}
}
