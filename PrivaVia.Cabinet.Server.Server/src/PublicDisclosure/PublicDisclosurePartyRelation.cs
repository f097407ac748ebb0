/*
 * Maps one link between a public disclosure case node and a party, together with the party type.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
	[Relation("PublicDisclosurePartyRelation")]
	public class PublicDisclosurePartyRelation
	{
		[Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
		public int Id { get; protected set; }
		/// <summary>
		/// Holds the case node id, not the PublicDisclosure key.
		/// </summary>
		public long PublicDisclosureCaseNodeId { get; set; }
		public long PartyId { get; set; }
		public F2PartyType Type { get; set; }
	}
}
