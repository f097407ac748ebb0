using System;
using System.Collections.Generic;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning a created chat. Gets sent at chat open.
	/// </summary>
	[Serializable]
	public class FullChatCreatedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// List of actor doc ids for the previous and current chat participants
		/// Should be completed at open
		/// </summary>
		public HashSet<int> ParticipantsDocIds { get; set; }

		/// <summary>
		/// Parameterless constructor leaves ParticipantsDocIds null, as in the note version.
		/// </summary>
		public FullChatCreatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public FullChatCreatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent){}
	}
}
