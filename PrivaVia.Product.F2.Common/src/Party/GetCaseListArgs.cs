namespace PrivaVia.Product.F2.Common.Party
{
	public class GetCaseListArgs
	{
		public int PartyDocId { get; set; }

		public string[] TaskGuideKeys { get; set; }

		public string[] PartyRelations { get; set; }

		/// <summary>
		/// MaxCount == 0 ==> No limit at all
		/// This will be enforced both in the SearchEngine and in the database query
		/// </summary>
		public int MaxCount { get; set; }

		public string SortKey { get; set; }

		public string SortDir { get; set; }
	}
}
