using System;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning an updated chat
	/// </summary>
	[Serializable]
	public class ChatUpdatedEvent : ChatBaseEvent
	{
		/// <summary>
		/// Adds nothing to ChatBaseEvent.
		/// </summary>
		public ChatUpdatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatUpdatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent){} 
	}
}
