namespace PrivaVia.Product.F2.Common.Party
{
	/// <summary>
	/// Class containing the neccessary parameters to be able to create a relation between two parties
	/// </summary>
	public class CreatePartyRelationArgs
	{
		public int FromDocId { get; set; }

		public int? ToDocId { get; set; }

		public string ToPersonalNumber { get; set; }

		public PartyRelationType Relation { get; set; }

		public string DisplayTitle { get; set; }
	}
}
