using System;
using System.Collections.Generic;
using PrivaVia.F2.Messages;


namespace PrivaVia.F2.SignalRMessages.DocumentEditors
{
	/// <summary>
	/// Notification that document editing has been terminated
	/// </summary>
	[Serializable]
	public class DocumentEditorsTerminatedEvent : BaseEvent
	{
		/// <summary>
		/// The first and last name of the user who initiated the termination
		/// </summary>
		public string ActingUserName { get; set; }

		/// <summary>
		/// The staffId of the user who initiated the termination
		/// </summary>
		public int ActingUserStaffId { get; set; }

		/// <summary>
		/// Id of staffs for all the affected users by the termination
		/// </summary>
		public HashSet<int> AffectedUserStaffIds { get; set; }


		/// <summary>
		/// To avoid clients reacting on events that they themselves have initiated
		/// </summary>
		public string OriginatingClientHash { get; protected set; }

		/// <summary>
		/// the NodeId of the termination
		/// </summary>
		public long NodeId { get; set; }


		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public DocumentEditorsTerminatedEvent() { }

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public DocumentEditorsTerminatedEvent(string actingUserName, int actingUserStaffId, List<int> affectedStaffIds, long nodeid, string originatingClientHash, int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId) :
			base(userId, organizationId, urgentSession, sentTime, eventId)
		{
			// Constructor order begins with the termination data and puts the BaseEvent arguments
			// last, unlike most events here.
			ActingUserName = actingUserName;
			ActingUserStaffId = actingUserStaffId;
			// Copies the list into a new set, so duplicate staff ids collapse and later changes to
			// the caller's list do not show here; a null list throws.
			AffectedUserStaffIds = new HashSet<int>(affectedStaffIds);
			NodeId = nodeid;
			OriginatingClientHash = originatingClientHash;
		}
	}
}
