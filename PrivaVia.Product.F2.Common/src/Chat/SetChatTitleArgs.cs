/*
 * Request setting chat ChatId's title to Title.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class SetChatTitleArgs
	{
		public long ChatId { get; set; }
		public string Title { get; set; }
	}
}
