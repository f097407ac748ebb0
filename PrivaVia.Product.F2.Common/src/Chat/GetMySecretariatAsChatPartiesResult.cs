/*
 * Response listing the caller's secretariat as chat parties. The constructor stores the given list
 * reference directly.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetMySecretariatAsChatPartiesResult
	{
		public List<ChatParty> Secretariat { get; set; }

		[Obsolete("For serialization only!")]
		public GetMySecretariatAsChatPartiesResult()
		{ }

		public GetMySecretariatAsChatPartiesResult(List<ChatParty> secretariat) => Secretariat = secretariat;
	}
}
