/*
 * Response with the resulting participants and the parties-without-access result.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class UpdateChatParticipantsResult
	{
		public List<F2ChatParticipant> ChatParticipants { get; set; }
		public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
