using System;

namespace PrivaVia.F2.SignalRMessages.F2Notes
{
	/// <summary>
	/// Notification concerning a new message in a note
	/// </summary>
	[Serializable]
	public class NoteMessageSentEvent : ChatAndNoteBaseEvent
	{
		/// <summary>
		/// Adds nothing to the base; the last-entry fields carry the new message.
		/// </summary>
		public NoteMessageSentEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public NoteMessageSentEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
		}
	}
}
