/*
 * Input for case details of one party, filtered by task guide keys and relations, and sorted.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class GetCaseDetailsArgs
	{
		public int PartyDocId { get; set; }

		public string[] TaskGuideKeys { get; set; }

		public string[] PartyRelations { get; set; }

		public string SortKey { get; set; }

		public string SortDir { get; set; }
	}
}
