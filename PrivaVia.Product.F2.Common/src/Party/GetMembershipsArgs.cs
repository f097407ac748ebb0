/*
 * Input that names the party whose memberships are fetched, by doc id.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class GetMembershipsArgs
	{
		public int PartyDocId { get; set; }
	}
}
