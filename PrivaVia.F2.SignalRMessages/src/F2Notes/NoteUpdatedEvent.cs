using System;


namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning an updated note
	/// </summary>
	[Serializable]
	public class NoteUpdatedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the type alone tells a client that a note was updated.
		/// </summary>
		public NoteUpdatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteUpdatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
