/*
 * Request to add a chat's approvers who have approved to chat ChatId. It declares no fields of its
 * own and forwards both constructor values to the abstract base.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddApproversWhoHaveApprovedToChatArgs : AddParticipantToChatArgs
	{
		[Obsolete("For serialization only!")]
		public AddApproversWhoHaveApprovedToChatArgs()
		{
		}

		public AddApproversWhoHaveApprovedToChatArgs(long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
		}
	}
}
