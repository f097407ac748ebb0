using System;


namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning an added participant in a note
	/// </summary>
	[Serializable]
	public class NoteParticipantCreatedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the type alone tells a client that a note participant was
		/// added.
		/// </summary>
		public NoteParticipantCreatedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteParticipantCreatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
