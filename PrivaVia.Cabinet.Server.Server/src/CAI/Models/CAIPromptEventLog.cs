/*
 * Event log entry for prompt changes, stored in its own relation joined to the base event log
 * through EventLogId. The constructor copies the prepared description, external id, context type
 * and action, and passes null first to the base with the CAPromptChanged type.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	[Relation("CAIPromptEventLog", BaseTypeRelationColumn = "EventLogId")]
	public class CAIPromptEventLog : EventLogBase
	{
		public string ExternalId { get; set; }
		public AIContextType ContextType { get; set; }
		public CAIPromptEventType Action { get; set; }

		[System.Obsolete("For serialization purposes only")]
		public CAIPromptEventLog()
		{ }

		public CAIPromptEventLog(CAIPromptEventLogBaseArgs args) : 
			base(null, EventLogDTO.EventLogTypes.CAPromptChanged, args.Description)
		{
			ExternalId = args.ExternalId;
			ContextType = args.ContextType;
			Action = args.Action;
		}
	}
}
