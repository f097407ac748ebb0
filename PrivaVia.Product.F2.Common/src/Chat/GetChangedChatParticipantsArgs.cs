/*
 * Request carrying the participant ids to look up. Because they are held in a HashSet, any
 * duplicate ids collapse into one entry.
 */
namespace PrivaVia.Product.F2.Common.Chat
{	
	public class GetChangedChatParticipantsArgs
    {
		[Obsolete("For serialization only")]
		public GetChangedChatParticipantsArgs() : base() { }

		public GetChangedChatParticipantsArgs(
			HashSet<long> chatParticipantIds)
        {			
			ChatParticipantIds = chatParticipantIds;
        }
		public HashSet<long> ChatParticipantIds { get; set; }
	}
}
