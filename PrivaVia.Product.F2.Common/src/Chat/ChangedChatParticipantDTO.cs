namespace PrivaVia.Product.F2.Common.Chat
{
	/// <summary>
	/// One changed participant, keyed by the dossier node so that it can be matched to stored
	/// chats.
	/// </summary>
	public class ChangedChatParticipantDTO
	{
		/// <summary>
		/// DossierNodeId instead of ChatNodeId in order to match better with where F2Chats are stored.
		/// </summary>
		public long ChatDossierNodeId { get; set; }

		public F2ChatParticipant ChatParticipant { get; set; }

		/// <summary>
		/// Parameterless constructor kept for serializers only.
		/// </summary>
		[Obsolete("For serialization only")]
		public ChangedChatParticipantDTO()
		{
		}

		public ChangedChatParticipantDTO(long chatDossierNodeId, F2ChatParticipant chatParticipant)
		{
			ChatDossierNodeId = chatDossierNodeId;
			ChatParticipant = chatParticipant;
		}
	}
}
