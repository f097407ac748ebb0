/*
 * Request naming the dossier node whose approvers who have approved are wanted as chat parties.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetApproversWhoHaveApprovedAsChatPartiesArgs
	{
		public long DossierNodeId { get; set; }

		[Obsolete("For serialization only!")]
		public GetApproversWhoHaveApprovedAsChatPartiesArgs()
		{ }

		public GetApproversWhoHaveApprovedAsChatPartiesArgs(
			long dossierNodeId) => DossierNodeId = dossierNodeId;
	}
}
