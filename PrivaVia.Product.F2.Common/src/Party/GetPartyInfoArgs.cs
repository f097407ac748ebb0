/*
 * Input that names the party whose information is fetched, by doc id.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class GetPartyInfoArgs
	{
		public int PartyDocId { get; set; }
	}
}
