/*
 * Stores a started approval process for moving a user's ongoing tasks to another user, with both
 * users' optional ids and their names, and provides the handler that writes it. The constructor
 * forwards the executing user, dossier and approval-template details to the shared base, with null
 * transaction id and description and the Started action. CreateInDatabase passes the record to a
 * newly built handler.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	/// <summary>
	/// The event for an approval process in which an administrator wants to move all ongoing tasks from one user to another.
	/// </summary>
	[Relation(RelationName = "UserToUserActionApprovalTemplateStartedEventLog", BaseTypeRelationColumn = "EventLogId")]
	class UserToUserActionApprovalTemplateStartedEventLog : AdministratorApprovalActionEventLog
	{
		private UserToUserActionApprovalTemplateStartedEventLogHandler Handler { get { return new UserToUserActionApprovalTemplateStartedEventLogHandler(); } }
		/// <summary>
		/// Both user ids are nullable, so either side may be recorded by name alone.
		/// </summary>
		public int? FromUserDocId { get; private set; }
		public string FromUserName { get; private set; }
		public int? ToUserDocId { get; private set; }
		public string ToUserName { get; private set; }
		
#pragma warning disable CS0612 // Obsolete is maintained for internal use by the Generic Handler
		[Obsolete("For GenericHandler only!")]
		public UserToUserActionApprovalTemplateStartedEventLog() { }
		public UserToUserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes eventLogType, int? fromUserDocId, string fromUserName, int? toUserDocId, string toUserName, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName)
			: base(null, null, eventLogType, executingUserDocId, executingUserUserName, startedApprovalProcessId, dossierNodeId, dossierTitle, startedApprovalProcessTemplateId, startedApprovalProcessTemplateName, ApprovalProcessAction.Started)
		{
			FromUserDocId = fromUserDocId;
			FromUserName = fromUserName;
			ToUserDocId = toUserDocId;
			ToUserName = toUserName;
		}
#pragma warning restore CS0612

		/// <summary>
		/// Returns whatever the handler's Create yields, cast to long inside the handler.
		/// </summary>
		public virtual long CreateInDatabase()
		{
			return Handler.Create(this);
		}
	}

	/// <summary>
	/// Builds its generic handler once in the constructor and reuses it for each Create on this
	/// instance.
	/// </summary>
	class UserToUserActionApprovalTemplateStartedEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<UserToUserActionApprovalTemplateStartedEventLog> Handler { get; }
		public UserToUserActionApprovalTemplateStartedEventLogHandler()
		{
			Handler = new GenericHandler<UserToUserActionApprovalTemplateStartedEventLog>(this);
		}

		public long Create(UserToUserActionApprovalTemplateStartedEventLog eventLog) => (long)Handler.Create(eventLog);
	}
}
