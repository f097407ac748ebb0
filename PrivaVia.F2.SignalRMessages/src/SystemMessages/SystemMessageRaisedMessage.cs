namespace PrivaVia.F2.SignalRMessages.SystemMessages
{
	/// <summary>
	/// Meddelande som skickas per användare som har unika meddelanden
	/// </summary>
	public class SystemMessageRaisedMessage
	{
		/// <summary>
		/// Id:t för det unika meddelandet
		/// </summary>
		public long SystemMessageId { get; }

		/// <summary>
		/// Identifierar om det är receiver som svarar på request som skickar ut detta eller ett request från
		/// en vanlig klient. Ignoreras notifications från receiver sätter man till värdet EMPTY (de flesta gör det)
		/// </summary>
		public string OriginatingClientHash { get; }

		#region Constructores

		/// <summary>
		/// Skapar en instans av klassen
		/// </summary>
		/// <param name="systemMessageid">Id:t på unika meddelandet som ska visas för användaren</param>
		/// <param name="originatingClientHash">Identifierar den klient som initierat åtgärden för att klienten kan ignorera sitt eget hash</param>
		public SystemMessageRaisedMessage(long systemMessageid, string originatingClientHash)
		{
			// Both values are read-only after construction, so a sender must choose the
			// originating hash when creating the message.
			SystemMessageId = systemMessageid;
			OriginatingClientHash = originatingClientHash;
		}

		#endregion
	}
}
