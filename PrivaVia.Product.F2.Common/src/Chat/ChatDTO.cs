/*
 * Snapshot of one chat with its entries and participants, plus an EntriesUpdated flag.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class ChatDTO
	{
		public F2Chat Chat { get; set; }
		public List<F2ChatEntry> ChatEntries { get; set; }
		public List<F2ChatParticipant> ChatParticipants { get; set; }
		public bool EntriesUpdated { get; set; }
	}
}
