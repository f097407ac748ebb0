/*
 * Response listing approvers as chat parties. The non-obsolete constructor keeps the caller's list
 * reference without copying it.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetApproversWhoHaveApprovedAsChatPartiesResult
	{
		public List<ChatParty> Approvers { get; set; }

		[Obsolete("For serialization only!")]
		public GetApproversWhoHaveApprovedAsChatPartiesResult()
		{ }

		public GetApproversWhoHaveApprovedAsChatPartiesResult(
			List<ChatParty> approvers) => Approvers = approvers;		
	}
}
