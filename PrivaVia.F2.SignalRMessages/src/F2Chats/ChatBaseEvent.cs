using System;
using System.Collections.Generic;

namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// The base event of the chat events
	/// </summary>
	[Serializable]
	public abstract class ChatBaseEvent : ChatAndNoteBaseEvent
	{

		/// <summary>
		/// List of the Update ChatParticipantDocIds
		/// Should be completed at all times
		/// </summary>
		public HashSet<int> ChatParticipantDocIds { get; set; }

		/// <summary>
		/// true if this is the last bulk of event messages for a chat launch
		/// </summary>
		public bool IsLastBulk { get; set; }

		/// <summary>
		/// Parameterless constructor leaves ChatParticipantDocIds null even though the doc comment
		/// says it should always be filled.
		/// </summary>
		public ChatBaseEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatBaseEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent) { }
	}
}
