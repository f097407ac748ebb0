/*
 * Request naming the dossier node whose sender and recipients should be returned as chat parties.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetSenderAndRecipientsAsChatPartiesArgs
	{
		public long DossierNodeId { get; set; }

		[Obsolete("For serialization only!")]
		public GetSenderAndRecipientsAsChatPartiesArgs()
		{ }

		public GetSenderAndRecipientsAsChatPartiesArgs(long dossierNodeId)
			=> DossierNodeId = dossierNodeId;
	}
}
