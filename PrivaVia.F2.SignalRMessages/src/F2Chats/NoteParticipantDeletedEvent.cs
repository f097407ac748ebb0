using System;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning a deleted participant in a note
	/// </summary>
	[Serializable]
	public class NoteParticipantDeletedEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Derives directly from ChatAndNoteBaseEvent, so it carries no participant ids.
		/// </summary>
		public NoteParticipantDeletedEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteParticipantDeletedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
