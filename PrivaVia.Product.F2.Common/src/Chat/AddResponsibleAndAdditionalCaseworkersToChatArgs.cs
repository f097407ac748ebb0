/*
 * Request to add the responsible and additional caseworkers to chat ChatId. It holds no data of
 * its own; both constructor values go to the base.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddResponsibleAndAdditionalCaseworkersToChatArgs : AddParticipantToChatArgs
	{
		[Obsolete("For serialization only!")]
		public AddResponsibleAndAdditionalCaseworkersToChatArgs()
		{
		}

		public AddResponsibleAndAdditionalCaseworkersToChatArgs(long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
		}
	}
}
