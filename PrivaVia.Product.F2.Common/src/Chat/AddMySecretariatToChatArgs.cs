/*
 * Request to add the caller's secretariat to chat ChatId. It adds no fields and passes both
 * constructor values straight to the base.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddMySecretariatToChatArgs : AddParticipantToChatArgs
	{
		[Obsolete("For serialization only!")]
		public AddMySecretariatToChatArgs()
		{
		}

		public AddMySecretariatToChatArgs(long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
		}
	}
}
