/*
 * Event log entry for a trust code, stored in the TrustCodeEventLog relation and joined to the
 * base entry through EventLogId.
 */
using static PrivaVia.Product.F2.Common.EventLog.EventLogDTO;
using PrivaVia.Product.F2.Common.EventLog;
			
namespace PrivaVia.Cabinet.Server.Server.TrustCode
{
	/// <summary>
	/// Used for logging changes in <see cref="Common.TrustCode"/> in EventLog.
	/// </summary>
	[Database.Generic.Relation("TrustCodeEventLog", BaseTypeRelationColumn = "EventLogId")]
	internal class TrustCodeEventLog : EventLogBase
	{
		public int TrustCodeId { get; set; }

		#region Constructors
		public TrustCodeEventLog()
		{
		}

		/// <summary>
		/// Protected, so outside code goes through the two factory methods or a subclass such as
		/// RolePrivilegeEventLog. The base receives null for its first and third arguments and only
		/// the event type.
		/// </summary>
		protected TrustCodeEventLog(int trustCodeId, EventLogTypes logType):base(null, logType, null)
		{
			TrustCodeId = trustCodeId;
		}
		
		public static TrustCodeEventLog BuildCreatedEvent(int trustCodeId)
		{
			return new TrustCodeEventLog(trustCodeId, EventLogTypes.TrustCodeCreated);
		}
		
		public static TrustCodeEventLog BuildUpdatedEvent(int trustCodeId)
		{
			return new TrustCodeEventLog(trustCodeId, EventLogTypes.TrustCodeUpdated);
		}
		#endregion Constructors
	}
}
