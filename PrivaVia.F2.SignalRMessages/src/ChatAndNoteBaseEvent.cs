/*
 * Abstract base for the chat and note events: it holds the chat id, the parent node and a flag for
 * whether that node is a case, a snapshot of the latest entry, a seen flag, a title and the
 * originating client hash. The copy constructor passes the event to BaseEvent and copies each of
 * its own ten properties, so derived event types can be built from one filled-in event.
 */
using System;
using PrivaVia.F2.Messages;


namespace PrivaVia.F2.SignalRMessages
{
	/// <summary>
	/// The base event of the notes and chats events
	/// </summary>
	[Serializable]
	public abstract class ChatAndNoteBaseEvent : BaseEvent
	{
		public string OriginatingClientHash { get; set; }


		public long ChatId { get; set; }


		public long ParentNodeId { get; set; }


		public bool ParentIsCase { get; set; }


		public DateTime LastEntryTimeStamp { get; set; }


		public string LastEntryCreator { get; set; }


		public string LastEntryText { get; set; }


		public long LastEntryId { get; set; }


		public bool SeenByCurrentUser { get; set; }


		public string ChatTitle { get; set; }

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatAndNoteBaseEvent(){ }

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatAndNoteBaseEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent)
		{
			// The copy is field by field, so a property added to this class must also be added
			// here and in the full constructor, or events built from another event will drop it.
			OriginatingClientHash = baseEvent.OriginatingClientHash;
			ChatId = baseEvent.ChatId;
			ParentNodeId = baseEvent.ParentNodeId;
			ParentIsCase = baseEvent.ParentIsCase;
			LastEntryTimeStamp = baseEvent.LastEntryTimeStamp;
			LastEntryCreator = baseEvent.LastEntryCreator;
			LastEntryText = baseEvent.LastEntryText;
			LastEntryId = baseEvent.LastEntryId;
			SeenByCurrentUser = baseEvent.SeenByCurrentUser;
			ChatTitle = baseEvent.ChatTitle;
		}


		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ChatAndNoteBaseEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long chatId, long parentNodeId, bool parentIsCase, DateTime lastEntryTimeStamp, string lastEntryCreator, string lastEntryText, long lastEntryId, bool seenByCurrentUser, string chatTitle, string originatingClientHash) :
			base(userId, organizationId, urgentSession, sentTime, eventId)
		{
			ChatId = chatId;
			ParentNodeId = parentNodeId;
			ParentIsCase = parentIsCase;
			LastEntryTimeStamp = lastEntryTimeStamp;
			LastEntryCreator = lastEntryCreator;
			LastEntryText = lastEntryText;
			LastEntryId = lastEntryId;
			SeenByCurrentUser = seenByCurrentUser;
			ChatTitle = chatTitle;
			OriginatingClientHash = originatingClientHash;
		}
	}
}
