/*
 * Records the start of an approval process for an action on an entity that may also involve a
 * template, and provides the handler that stores it. The record extends the template-action record
 * with the entity id and name. Its handler extends the template-action handler but wraps its own
 * generic handler for this exact type. Because CreateInDatabase overrides the base class's virtual
 * method, saving through a base-typed reference still stores the full derived record.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	/// <summary>
	/// The event for an approval process in which an administrator wants to delete or add an entity, might have a template id attached depending on the type of administrator control the approval template controls.
	/// </summary>
	[Relation(RelationName = "EntityAndTemplateActionApprovalTemplateStartedEventLog", BaseTypeRelationColumn = "EventLogId")]
	sealed class EntityAndTemplateActionApprovalTemplateStartedEventLog : TemplateActionApprovalTemplateStartedEventLog
	{
		/// <summary>
		/// A new handler is created on each access.
		/// </summary>
		private EntityAndTemplateActionApprovalTemplateStartedEventLogHandler Handler { get { return new EntityAndTemplateActionApprovalTemplateStartedEventLogHandler(); } }
		public int EntityId { get; private set; }
		public string EntityName { get; private set; }
		
#pragma warning disable CS0612 // Obsolete is maintained for internal use by the Generic Handler
		[Obsolete("For GenericHandler only!")]
		public EntityAndTemplateActionApprovalTemplateStartedEventLog() { }
		/// <summary>
		/// Everything except the entity fields goes to the template-action base, which records the
		/// action as Started. The event-log type is chosen by the caller.
		/// </summary>
		public EntityAndTemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes eventLogType, int entityId, string entityName, long? templateId, string templateName, int executingUserDocId, string executingUserUserName, long startedApprovalProcessId, long dossierNodeId, string dossierTitle, long startedApprovalProcessTemplateId, string startedApprovalProcessTemplateName)
			: base(eventLogType, templateId, templateName, executingUserDocId, executingUserUserName, startedApprovalProcessId, dossierNodeId, dossierTitle, startedApprovalProcessTemplateId, startedApprovalProcessTemplateName)
		{
			EntityId = entityId;
			EntityName = entityName;
		}
#pragma warning restore CS0612

		public override long CreateInDatabase()
		{
			return Handler.Create(this);
		}
	}

	/// <summary>
	/// Its Create overload takes the derived record, so calls with this type bind to it rather than
	/// to the base handler's Create.
	/// </summary>
	sealed class EntityAndTemplateActionApprovalTemplateStartedEventLogHandler : TemplateActionApprovalTemplateStartedEventLogHandler
	{
		private GenericHandler<EntityAndTemplateActionApprovalTemplateStartedEventLog> Handler { get; }
		public EntityAndTemplateActionApprovalTemplateStartedEventLogHandler()
		{
			Handler = new GenericHandler<EntityAndTemplateActionApprovalTemplateStartedEventLog>(this);
		}

		public long Create(EntityAndTemplateActionApprovalTemplateStartedEventLog eventLog) => (long)Handler.Create(eventLog);
	}
}
