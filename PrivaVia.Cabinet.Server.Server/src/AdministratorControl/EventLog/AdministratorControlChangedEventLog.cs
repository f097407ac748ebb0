/*
 * Defines an event-log record for administrator-control changes, plus the handler that stores and
 * queries it. The record uses the base event-log type AdministratorControlChanged and adds the
 * event type, the entity id and type, and an approval template id. Its Relation attribute names
 * its own relation and the EventLogId column that ties it to the base record. CreateInDatabase
 * sends the record through a fresh handler, and Read returns stored records matching both an event
 * type and an entity type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	[Relation(RelationName = "AdministratorControlChangedEventLog", BaseTypeRelationColumn = "EventLogId")]
	[DebuggerDisplay("{(EntityType EntityId EventType),nq}")]
	sealed class AdministratorControlChangedEventLog : EventLogBase
	{
		/// <summary>
		/// A new handler is built on every access, so no handler state is shared between calls.
		/// </summary>
		private AdministratorControlChangedEventLogHandler Handler { get { return new AdministratorControlChangedEventLogHandler(); } }

		public AdministratorControlEventType EventType { get; private set; }
		public int EntityId { get; private set; }
		public AdministratorControlEntityType EntityType { get; private set; }
		public long ApprovalProcessTemplateId { get; private set; }

#pragma warning disable CS0612 // Obsolete is maintained for internal use by the Generic Handler
		[Obsolete("For GenericHandler only!")]
		public AdministratorControlChangedEventLog() { }
		/// <summary>
		/// Passes null for the transaction id and the description, so those base fields are left
		/// unset.
		/// </summary>
		public AdministratorControlChangedEventLog(AdministratorControlEventType eventType, int entityId, AdministratorControlEntityType entityType, long approvalProcessTemplateId)
			: this(null, null, eventType, entityId, entityType, approvalProcessTemplateId)
		{
			EventType = eventType;
			EntityId = entityId;
			EntityType = entityType;
			ApprovalProcessTemplateId = approvalProcessTemplateId;
		}
#pragma warning restore CS0612
		/// <summary>
		/// The event-log type is fixed here, so every record of this class is stored as
		/// AdministratorControlChanged.
		/// </summary>
		public AdministratorControlChangedEventLog(Guid? transactionId, string description, AdministratorControlEventType eventType, int entityId, AdministratorControlEntityType entityType, long approvalProcessTemplateId)
			: base(transactionId, EventLogDTO.EventLogTypes.AdministratorControlChanged, description)
		{
			EventType = eventType;
			EntityId = entityId;
			EntityType = entityType;
			ApprovalProcessTemplateId = approvalProcessTemplateId;
		}

		public long CreateInDatabase()
		{
			return Handler.Create(this);
		}
	}

	sealed class AdministratorControlChangedEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<AdministratorControlChangedEventLog> Handler { get; }
		public AdministratorControlChangedEventLogHandler()
		{
			Handler = new GenericHandler<AdministratorControlChangedEventLog>(this);
		}

		public long Create(AdministratorControlChangedEventLog eventLog) => (long)Handler.Create(eventLog);

		public List<AdministratorControlChangedEventLog> Read(AdministratorControlEventType eventType, AdministratorControlEntityType entityType)
		{
			// The filter names EventType as @param1 and EntityType as @param2, matching the order
			// of the two arguments after the filter text.
			return Handler.Read("[EventType] = @param1 AND EntityType = @param2", eventType, entityType);
		}
	}
}
