using System;


namespace PrivaVia.F2.SignalRMessages.F2Chats
{
	/// <summary>
	/// Notification concerning an updated participant in a chat
	/// </summary>
	[Serializable]
	public class ParticipantUpdatedBaseEvent : ChatBaseEvent
	{
		/// <summary>
		/// Id of the updated chat participant
		/// </summary>
		public long UpdatedChatParticipantId { get; set; }

		/// <summary>
		/// User id of the updated chat participant
		/// </summary>
		public int UpdatedChatParticipantUserId { get; set; }

		#region ParticipantUpdatedBaseEvent *

		/// <summary>
		/// Neither constructor sets the updated participant ids; they are assigned after
		/// construction.
		/// </summary>
		public ParticipantUpdatedBaseEvent(){}

		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		public ParticipantUpdatedBaseEvent(ChatAndNoteBaseEvent baseEvent) : base(baseEvent){}

		
		#endregion
	}
}
