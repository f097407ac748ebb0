/*
 * Stores a started approval process for a user action, together with the user, trust and
 * organisation it concerns, and provides the handler that writes it. Like the other approval-start
 * records, it passes null transaction id and description and the Started action to the shared
 * base. CreateInDatabase hands the record to a freshly built handler that wraps a generic handler
 * for this type.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	/// <summary>
	/// The event log for an approval process in which an administrator wants to add, remove, activate or deactivate a user.
	/// </summary>
	[Relation(RelationName = "UserActionApprovalTemplateStartedEventLog", BaseTypeRelationColumn = "EventLogId")]
	class UserActionApprovalTemplateStartedEventLog : AdministratorApprovalActionEventLog
	{
		private UserActionApprovalTemplateStartedEventLogHandler Handler { get { return new UserActionApprovalTemplateStartedEventLogHandler(); } }
		/// <summary>
		/// The user id is nullable while the trust code and organisation id are plain ints, so a
		/// record always carries trust and organisation numbers but may lack a user id.
		/// </summary>
		public int? UserDocId { get; private set; }
		public string UserName { get; private set; }
		public int TrustCode { get; private set; }
		public string TrustName { get; private set; }
		public int OrgId { get; private set; }
		public string OrgName { get; private set; }
		
#pragma warning disable CS0612 // Obsolete is maintained for internal use by the Generic Handler
		[Obsolete("For GenericHandler only!")]
		public UserActionApprovalTemplateStartedEventLog() {}
		public UserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes eventLogType, int? userDocId, string userName, int trustCode, string trustName, int orgId, string orgName, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName)
			: base(null, null, eventLogType, executingUserDocId, executingUserUserName, startedApprovalProcessId, dossierNodeId, dossierTitle, startedApprovalProcessTemplateId, startedApprovalProcessTemplateName, ApprovalProcessAction.Started)
		{
			UserDocId = userDocId;
			UserName = userName;
			TrustCode = trustCode;
			TrustName = trustName;
			OrgId = orgId;
			OrgName = orgName;
		}
#pragma warning restore CS0612

		/// <summary>
		/// Virtual, like the other approval-start records, so a subclass can override how it is
		/// saved.
		/// </summary>
		public virtual long CreateInDatabase()
		{
			return Handler.Create(this);
		}
	}

	class UserActionApprovalTemplateStartedEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<UserActionApprovalTemplateStartedEventLog> Handler { get; }
		public UserActionApprovalTemplateStartedEventLogHandler()
		{
			Handler = new GenericHandler<UserActionApprovalTemplateStartedEventLog>(this);
		}

		public long Create(UserActionApprovalTemplateStartedEventLog eventLog) => (long)Handler.Create(eventLog);
	}
}
