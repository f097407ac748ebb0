/*
 * Request setting whether chat ChatId expires.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class SetChatExpiresArgs
	{
		public long ChatId { get; set; }
		public bool Expires { get; set; }
	}
}
