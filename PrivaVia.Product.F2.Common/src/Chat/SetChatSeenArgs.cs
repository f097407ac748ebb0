/*
 * Request to set chat ChatId's seen state, with an optional latest entry and organization.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class SetChatSeenArgs
	{
		public long ChatId { get; set; }
		public bool IsSeen { get; set; }
		public long? LatestSeenChatEntryId { get; set; }
		public int? OrganizationId { get; set; }
	}
}
