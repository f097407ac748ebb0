using System;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning an updated participant in a chat
	/// </summary>
	[Serializable]
	public class ChatParticipantUpdatedEvent : ParticipantUpdatedBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the updated participant ids are inherited.
		/// </summary>
		public ChatParticipantUpdatedEvent() {}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatParticipantUpdatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
