/*
 * Records the start of an approval process for adding or removing an approval template, and
 * provides its handler. The record adds an optional template id and a template name to the shared
 * administrator-approval fields. It serves as the base of the entity-and-template record, whose
 * constructor and handler build on the ones here.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	/// <summary>
	/// The event for an approval process in which an administrator wants to add or remove a approval template, might have a template id attached depending on the type of administrator control the approval template controls.
	/// </summary>
	[Relation(RelationName = "TemplateActionApprovalTemplateStartedEventLog", BaseTypeRelationColumn = "EventLogId")]
	class TemplateActionApprovalTemplateStartedEventLog : AdministratorApprovalActionEventLog
	{
		private TemplateActionApprovalTemplateStartedEventLogHandler Handler { get { return new TemplateActionApprovalTemplateStartedEventLogHandler(); } }
		public long? TemplateId { get; private set; }
		public string TemplateName { get; private set; }
		
#pragma warning disable CS0612 // Obsolete is maintained for internal use by the Generic Handler
		[Obsolete("For GenericHandler only!")]
		public TemplateActionApprovalTemplateStartedEventLog() {}
		/// <summary>
		/// Marks the action as Started and passes null transaction id and description to the base.
		/// The caller picks the event-log type, which lets the entity-and-template subclass reuse
		/// this constructor.
		/// </summary>
		public TemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes eventLogType, long? templateId, string templateName, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName)
			: base(null, null, eventLogType, executingUserDocId, executingUserUserName, startedApprovalProcessId, dossierNodeId, dossierTitle, startedApprovalProcessTemplateId, startedApprovalProcessTemplateName, ApprovalProcessAction.Started)
		{
			TemplateId = templateId;
			TemplateName = templateName;
		}
#pragma warning restore CS0612

		/// <summary>
		/// Overridden by the entity-and-template record, so when the object is of that type the
		/// call reaches that record's own handler.
		/// </summary>
		public virtual long CreateInDatabase()
		{
			return Handler.Create(this);
		}
	}

	class TemplateActionApprovalTemplateStartedEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<TemplateActionApprovalTemplateStartedEventLog> Handler { get; }
		public TemplateActionApprovalTemplateStartedEventLogHandler()
		{
			Handler = new GenericHandler<TemplateActionApprovalTemplateStartedEventLog>(this);
		}

		public long Create(TemplateActionApprovalTemplateStartedEventLog eventLog) => (long)Handler.Create(eventLog);
	}
}
