/*
 * Input for fetching one party by doc id, optionally narrowed to a membership.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class GetPartyArgs
	{
		public int DocId { get; set; }

		public int? MembershipId { get; set; }

		public bool OnlyActiveParties { get; set; }

		public bool FetchExtraEmails { get; set; }
	}
}
