/*
 * Response for chat creation: the new id, the chat snapshot and the parties-without-access result.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{		
	public class CreateNewChatResult
	{	
		public long ChatId { get; set; }
		public ChatDTO ChatDTO { get; set; }
		public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
