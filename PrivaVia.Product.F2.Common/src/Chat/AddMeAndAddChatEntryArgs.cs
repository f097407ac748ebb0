/*
 * Request bundle that posts Text to chat ChatId. The access arguments and both confirmation flags
 * travel as plain settable properties.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddMeAndAddChatEntryArgs
	{
		public long ChatId { get; set; }
		public string Text { get; set; }
		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
		public bool UseConfirmationException { get; set; }
		public bool UserConfirmed { get; set; }
	}
}
