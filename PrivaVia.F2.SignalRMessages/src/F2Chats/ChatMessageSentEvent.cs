using System;

namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning a new message in a chat
	/// </summary>
	[Serializable]
	public class ChatMessageSentEvent : ChatBaseEvent
	{
		/// <summary>
		/// Adds nothing to ChatBaseEvent; the participant set and the bulk flag come from there.
		/// </summary>
		public ChatMessageSentEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatMessageSentEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
