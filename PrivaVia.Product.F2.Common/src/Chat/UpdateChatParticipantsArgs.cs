/*
 * Request replacing chat ChatId's participants, together with the parties-without-access
 * arguments.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class UpdateChatParticipantsArgs
	{
		public List<F2ChatParticipant> ChatParticipants { get; set; }
		public long ChatId { get; set; }
		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
	}
}
