/*
 * Request to add the sender and recipients to chat ChatId. It carries no extra fields and forwards
 * both constructor values to the base.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddSenderAndRecipientsToChatArgs : AddParticipantToChatArgs
	{
		[Obsolete("For serialization only!")]
		public AddSenderAndRecipientsToChatArgs()
		{
		}

		public AddSenderAndRecipientsToChatArgs(long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
		}
	}
}
