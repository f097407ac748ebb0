using System;


namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning a deleted note
	/// </summary>
	[Serializable]
	public class NoteDeletedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the type alone tells a client that a note was deleted.
		/// </summary>
		public NoteDeletedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteDeletedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
