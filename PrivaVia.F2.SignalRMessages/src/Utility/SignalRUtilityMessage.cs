using System;
using PrivaVia.F2.Messages;

namespace PrivaVia.F2.SignalRMessages.Utility
{
	/// <summary>
	/// Det finns tillfällen då servicen behöver skicka olika meddelanden till signalR för underhåll
	/// </summary>
	public class SignalRUtilityMessage : BaseEvent
	{
		/// <summary>
		/// Carries no data beyond BaseEvent except the flag below, which must be set after
		/// construction because the constructor leaves it false.
		/// </summary>
		public SignalRUtilityMessage(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId) :
			 base(userId, organizationId, urgentSession, sentTime, eventId) { }

		/// <summary>
		/// Utskrift av session och anslutningsmappningar
		/// </summary>
		public bool PrintSessionAndConnectionMappingRequested { get; set; }
	}
}
