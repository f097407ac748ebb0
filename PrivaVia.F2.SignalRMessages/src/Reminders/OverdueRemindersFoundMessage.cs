using System.Collections.Generic;

namespace PrivaVia.F2.SignalRMessages.Reminders
{
	/// <summary>
	/// Meddelande som skickas när förfallna påminnelser har hittats
	/// </summary>
	public class OverdueRemindersFoundMessage
	{
		/// <summary>
		/// List of the UserDocIds that got reminders overdue
		/// </summary>
		public List<int> UserDocIdsWithOverdueReminders { get; }

		/// <summary>
		/// Identifierar om det är receiver som svarar på request som skickar ut detta eller ett request från
		/// en vanlig klient. Ignoreras notifications från receiver sätter man till värdet EMPTY (de flesta gör det)
		/// </summary>
		public string OriginatingClientHash { get; }

		/// <summary>
		/// Skapar en instans av klassen
		/// </summary>
		/// <param name="originatingClientHash">Identifierar den klient som initierat åtgärden för att klienten kan ignorera sitt eget hash</param>
		public OverdueRemindersFoundMessage(string originatingClientHash)
		{
			// Starts as an empty list, never null, so a sender adds ids to it after construction;
			// the property has no setter, so the list itself cannot be replaced.
			UserDocIdsWithOverdueReminders = new List<int>();
			OriginatingClientHash = originatingClientHash;
		}
	}
}
