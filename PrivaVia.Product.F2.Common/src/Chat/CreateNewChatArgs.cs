/*
 * Request to create a chat from a chat object, its entry, its participants and the access
 * arguments.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class CreateNewChatArgs
	{
		public F2Chat Chat { get; set; }
		public F2ChatEntry ChatEntry { get; set; }
		public List<F2ChatParticipant> ChatParticipants { get; set; }
		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
	}
}
