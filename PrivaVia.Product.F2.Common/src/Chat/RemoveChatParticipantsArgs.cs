/*
 * Request removing the listed user doc ids from chat ChatId.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class RemoveChatParticipantsArgs
	{
		public List<int> UserDocIds { get; set; }
		public long ChatId { get; set; }
	}
}
