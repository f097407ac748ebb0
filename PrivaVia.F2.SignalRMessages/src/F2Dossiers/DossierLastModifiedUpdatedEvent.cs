using PrivaVia.F2.Messages.F2Dossiers;
using System;

namespace PrivaVia.F2.SignalRMessages.F2Dossiers
{
	/// <summary>
	/// Notification concerning updated last modified date to dossier
	/// </summary>
	public class DossierLastModifiedUpdatedEvent : DossierBaseEvent
	{
		#region  Constructores

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		/// <param name="userId">The id of the user that is assigned to the event</param>
		/// <param name="organizationId">Organization that this event pertains to</param>
		/// <param name="urgentSession">Override standard session cutting time in sessions</param> 
		/// <param name="sentTime">The time of the sending of the event from Orchestra</param>
		/// <param name="eventId">The internal Id of the event</param>
		/// <param name="dossierId">Dossier NodeId</param>
		/// <param name="originatingClientHash">Identifies the client that initiated the event</param>
		public DossierLastModifiedUpdatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierId, string originatingClientHash) :
			 base(userId, organizationId, urgentSession, sentTime, eventId, dossierId)
		{
			// Only the originating hash is set here; the dossier id goes through the base
			// constructor, and the hash property is declared in the dossier base.
			OriginatingClientHash = originatingClientHash;
		}
		
		#endregion
	}
}
