/*
 * Request to add one unit, identified by DocId, to a chat. The chat id and the optional access
 * arguments are handled by the base constructor.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddUnitToChatArgs : AddParticipantToChatArgs
	{
		public int DocId { get; set; }

		[Obsolete("For serialization only!")]
		public AddUnitToChatArgs()
		{
		}

		public AddUnitToChatArgs(int docId, long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
			DocId = docId;
		}
	}
}
