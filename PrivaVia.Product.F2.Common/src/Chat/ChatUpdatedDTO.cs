/*
 * Response pairing a chat with the participants whose records changed.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class ChatUpdatedDTO
	{
		public F2Chat Chat { get; set; }
		public List<F2ChatParticipant> UpdatedParticipants { get; set; }
	}
}
