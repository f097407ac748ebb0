/*
 * Response listing the sender and recipients as chat parties. The non-obsolete constructor stores
 * the given list reference without copying it.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetSenderAndRecipientsAsChatPartiesResult
	{
		public List<ChatParty> SenderAndRecipients { get; set; }

		[Obsolete("For serialization only!")]
		public GetSenderAndRecipientsAsChatPartiesResult()
		{ }

		public GetSenderAndRecipientsAsChatPartiesResult(
			List<ChatParty> senderAndRecipients) => SenderAndRecipients = senderAndRecipients;
	}
}
