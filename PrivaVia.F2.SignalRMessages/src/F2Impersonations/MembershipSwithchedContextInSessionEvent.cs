using System;
using PrivaVia.F2.Messages;

namespace PrivaVia.F2.SignalRMessages.F2Impersonations
{
	/// <summary>
	/// Notification that a session has switched membership context
	/// </summary>
	public class MembershipSwithchedContextInSessionEvent : BaseEvent
	{
		/// <summary>
		/// The new session guid
		/// </summary>
		public Guid NewSessionGuid { get; set; }

		/// <summary>
		/// The old staff id
		/// </summary>
		public int OldStaffId { get; set; }

		/// <summary>
		/// The new staff id
		/// </summary>
		public int NewStaffId { get; set; }


		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public MembershipSwithchedContextInSessionEvent(int userId, int? organizationId, DateTime? urgentSession, int oldStaffId, int newStaffId, Guid newSessionGuid, DateTime sentTime, Guid eventId) :
			base(userId, organizationId, urgentSession, sentTime, eventId)
		{
			// Parameter order differs from the property order: the staff ids come before the
			// session guid, and sentTime and eventId come last.
			OldStaffId = oldStaffId;
			NewStaffId = newStaffId;
			NewSessionGuid = newSessionGuid;
		}
		
	}
}
