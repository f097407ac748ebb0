using System;
using PrivaVia.F2.Messages;

namespace PrivaVia.F2.SignalRMessages.CAI
{
	/// <summary>
	/// Meddelande som skickas ut när AI-promptarna(prompts) ändras
	/// </summary>
	public class CAIPromptsUpdatedEvent : BaseEvent
	{
		#region Constructores

		/// <summary>
		/// Skapar en instans av klassen
		/// </summary>
		/// <param name="userId">Den användare som ska ta emot request</param>
		/// <param name="organizationId">id för organisationen som datat handlar om</param>
		/// <param name="urgentSession">Sessionshanteringsdatum</param>
		/// <param name="sentTime">Tiden som request sändes till Orchestra</param>
		/// <param name="eventId">Event id</param>
		public CAIPromptsUpdatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId) : base(userId, organizationId, urgentSession, sentTime, eventId)
		{ }
		#endregion
	}
}
