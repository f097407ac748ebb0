/*
 * Maps one row of the PartyPicture relation: an auto-increment key, the party document it belongs
 * to, a document node and an optional size.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Party.PartyPicture
{
	[Relation("PartyPicture")]
	public class PartyPicture
	{
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public int Id { get; set; }

		public int PartyDocId { get; set; }

		public long DocumentNodeId { get; set; }

		public int? Size { get; set; }
	}
}
