using System;
using PrivaVia.F2.Messages;

namespace PrivaVia.F2.SignalRMessages
{
	
	/// <summary>
	/// En ny målpunkt är vald i arbetsflödet.
	/// </summary>
	public class ApprovalSecretariatChangedEvent : BaseEvent
	{
		/// <summary>
		/// Dossier node Id
		/// </summary>
		public long DossierNodeId { get; protected set; }

		/// <summary>
		/// The new secretariat node that is target in the approval
		/// </summary>
		public long SecretariatId { get; protected set; }

		/// <summary>
		/// The new secretariat actor ID that is selected in the approval
		/// </summary>
		public int SecretariatActorDocId { get; protected set; }


		/// <summary>
		/// To avoid clients reacting on events that they themselves have initiated
		/// </summary>
		public string OriginatingClientHash { get; protected set; }

		/// <summary>
		/// Creates en instance of the class
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="organizationId"></param>
		/// <param name="urgentSession"></param>
		/// <param name="sentTime"></param>
		/// <param name="eventId"></param>
		/// <param name="dossierNodeId"></param>
		/// <param name="secretariatId"></param>
		/// <param name="secretariatActorDocId"></param>
		/// <param name="originatingClientHash"></param>
		public ApprovalSecretariatChangedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierNodeId, long secretariatId, int secretariatActorDocId, string originatingClientHash) :
			base(userId, organizationId, urgentSession, sentTime, eventId)
		{
			// Plain assignment with no checks, so a null or empty originatingClientHash is stored
			// as given and clients cannot tell this event came from one of them.
			DossierNodeId = dossierNodeId;
			SecretariatId = secretariatId;
			SecretariatActorDocId = secretariatActorDocId;
			// Setter is protected, so after construction only this class or a subclass can change
			// which client is treated as the originator.
			OriginatingClientHash = originatingClientHash;
		}
	}
}
