using System;
using PrivaVia.F2.SignalRMessages.F2Chats;


namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning an updated participant in a note
	/// </summary>
	[Serializable]
	public class NoteParticipantUpdatedEvent : ParticipantUpdatedBaseEvent
	{
		/// <summary>
		/// Derives from the chat participant base, so it also carries ChatParticipantDocIds and the
		/// updated participant ids, which are left unset here.
		/// </summary>
		public NoteParticipantUpdatedEvent() { }

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteParticipantUpdatedEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent) { }
	}
}
