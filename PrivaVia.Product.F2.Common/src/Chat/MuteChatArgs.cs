/*
 * Mute request for chat ChatId. MuteIndefinitely defaults to false.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class MuteChatArgs
	{
		public long ChatId { get; set; }
		public bool Unmute { get; set; }
		public bool MuteIndefinitely { get; set; } = false;
		public int DurationInMinutes { get; set; }
	}
}
