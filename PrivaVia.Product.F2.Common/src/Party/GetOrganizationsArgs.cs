/*
 * Input for fetching organizations; carries an organization party and a user party.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class GetOrganizationsArgs
	{
		public EsdhParty Organization { get; set; }

		public EsdhParty User { get; set; }
	}
}
