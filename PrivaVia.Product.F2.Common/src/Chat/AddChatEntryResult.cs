/*
 * Response that pairs the resulting chat entries with a parties-without-access result, both
 * settable for serialization.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddChatEntryResult
	{
		public List<F2ChatEntry> ChatEntries { get; set; }
		public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
