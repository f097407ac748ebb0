/*
 * Response pairing a chat with its updated participants.
 */
namespace PrivaVia.Product.F2.Common.Chat
{	
	public class SetChatSeenDTO
	{
		public F2Chat Chat { get; set; }
		public List<F2ChatParticipant> UpdatedParticipants { get; set; }
	}
}
