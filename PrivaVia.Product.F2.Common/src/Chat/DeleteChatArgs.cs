/*
 * Request that names the chat to delete by its id alone.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class DeleteChatArgs
	{
		public long ChatId { get; set; }
	}
}
