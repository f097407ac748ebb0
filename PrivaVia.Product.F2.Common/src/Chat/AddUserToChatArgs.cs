/*
 * Request to add one user, identified by DocId, to a chat. The chat id and the optional access
 * arguments are stored by the base.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddUserToChatArgs : AddParticipantToChatArgs
	{
		public int DocId { get; set; }

		[Obsolete("For serialization only!")]
		public AddUserToChatArgs()
		{
		}

		public AddUserToChatArgs(int docId, long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
			DocId = docId;
		}
	}
}
