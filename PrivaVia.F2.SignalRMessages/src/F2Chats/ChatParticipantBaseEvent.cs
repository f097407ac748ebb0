namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// The base event of the chat participant events
	/// </summary>
	[System.Serializable]
	public abstract class ChatParticipantBaseEvent : ChatBaseEvent
	{
		/// <summary>
		/// Actor doc id of the affected chat participant
		/// </summary>
		public int ChatParticipantDocId { get; set; }

		/// <summary>
		/// The copy constructor does not set ChatParticipantDocId; it must be set after the event
		/// is copied.
		/// </summary>
		public ChatParticipantBaseEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatParticipantBaseEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent){}
	}
}
