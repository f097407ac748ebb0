/*
 * Update request for chat ChatId relative to LastEntriesDateTime. IsInitialLoad and MarkAsRead
 * default to false, and the two-argument constructor leaves them false.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class ChatUpdateArguments
	{
		public long ChatId { get; set; }
		public DateTime LastEntriesDateTime { get; set; }
		public bool IsInitialLoad { get; set; } = false;
		public bool MarkAsRead { get; set; } = false;

		public ChatUpdateArguments()
		{

		}

		public ChatUpdateArguments(long chatId, DateTime lastEntriesDateTime)
		{
			ChatId = chatId;
			LastEntriesDateTime = lastEntriesDateTime;
		}
	}
}
