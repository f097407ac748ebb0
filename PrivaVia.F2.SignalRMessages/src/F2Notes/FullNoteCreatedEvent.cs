using System;
using System.Collections.Generic;


namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning a created note. Gets sent at note open.
	/// </summary>
	[Serializable]
	public class FullNoteCreatedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// List of actor doc ids for the previous and current note participants
		/// Should be completed at open
		/// </summary>
		public HashSet<int> ParticipantsDocIds { get; set; }

		/// <summary>
		/// Parameterless constructor leaves ParticipantsDocIds null; only the ChatAndNoteBaseEvent
		/// fields come from the copy constructor, so the set must be filled in separately.
		/// </summary>
		public FullNoteCreatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public FullNoteCreatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent) { }
	}
}
