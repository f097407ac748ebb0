using System;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning a deleted participant in a chat
	/// </summary>
	[Serializable]
	public class ChatParticipantDeletedEvent : ChatParticipantBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the type alone tells a client that a chat participant was
		/// removed.
		/// </summary>
		public ChatParticipantDeletedEvent() { }

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatParticipantDeletedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent) { }
	}
}
