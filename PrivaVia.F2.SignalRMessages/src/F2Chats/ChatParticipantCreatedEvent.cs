using System;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning an added participant in a chat
	/// </summary>
	[Serializable]
	public class ChatParticipantCreatedEvent : ChatParticipantBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the type alone tells a client that a chat participant was
		/// added.
		/// </summary>
		public ChatParticipantCreatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatParticipantCreatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent){}
	}
}
