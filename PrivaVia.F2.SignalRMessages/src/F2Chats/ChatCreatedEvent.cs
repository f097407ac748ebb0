namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning a created chat. Gets sent at chat initiation.
	/// </summary>
	public class ChatCreatedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Derives from ChatAndNoteBaseEvent, not ChatBaseEvent, so it carries neither participant
		/// ids nor IsLastBulk.
		/// </summary>
		public ChatCreatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatCreatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
