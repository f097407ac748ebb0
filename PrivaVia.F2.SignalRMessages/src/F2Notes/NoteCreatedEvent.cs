using System;


namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning a created note. Gets sent at note initiation.
	/// </summary>
	[Serializable]
	public class NoteCreatedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the type alone tells a client that a note was created.
		/// </summary>
		public NoteCreatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteCreatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
