/*
 * Finds and reads SimpleCase rows for case lookups, by node id list, by free text, by where clause
 * or by a single node id. SimpleCaseSearch prepares a full-text expression and a LIKE pattern;
 * when the text parses as a partial case number, it also prepares prefix and exact case number
 * parameters. GetNodeIdSelectStatements picks the subqueries whose node ids are UNIONed into one
 * where clause. An exact case number hit is then moved to the top of the results. The node id
 * search and the reads follow NavigationSimpleCaseHandler for a different row type.
 */
namespace PrivaVia.Cabinet.Server.Server.Case
{
	public class SimpleCaseHandler : CaseBaseHandler
	{
		protected global::PrivaVia.Database.Generic.GenericHandler<global::PrivaVia.Product.F2.Common.SimpleCase> Handler;
		public SimpleCaseHandler() : base()
		{
			string relationName = global::PrivaVia.Database.Generic.GenericHandler<global::PrivaVia.Product.F2.Common.F2Case>.GetRelationName(typeof(global::PrivaVia.Product.F2.Common.F2Case));
			Handler = new global::PrivaVia.Database.Generic.GenericHandler<global::PrivaVia.Product.F2.Common.SimpleCase>(this, global::PrivaVia.Cabinet.Server.LoggingProvider.LoggingProviderFactory.Construct(relationName, CurrentUserInfo), null);
		}
		public global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase> SimpleCaseNodeIdSearch(global::System.Collections.Generic.List<long> nodeIds, int numbersToFetch, bool ExcludeClosedCasesIfFullCaseSemantics)
		{
			if (nodeIds == null || nodeIds.Count == 0)
				return new global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase>();
			global::PrivaVia.Product.F2.Common.ISharedSettingsService settings = global::PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::PrivaVia.Product.F2.Common.ISharedSettingsService>();
			// Same rule as the navigation handler: no ids means no query, and Status = 0 is added
			// only when exclusion is asked for and F2CaseClosedSemantics is 0.
			string statusFilter = !(!ExcludeClosedCasesIfFullCaseSemantics || settings.F2CaseClosedSemantics != 0) ? " and Status = 0 " : "";
			return Handler.Read("node.id in (" + string.Join(",", nodeIds.ToArray()) + ")" + statusFilter, (global::System.Collections.Generic.Dictionary<string, object>)null, numbersToFetch, " id desc ", null, null, false);
		}
		public global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase> SimpleCaseSearch(string searchtext, int numbersToFetch, bool ExcludeClosedCasesIfFullCaseSemantics)
		{
			global::System.Collections.Generic.Dictionary<string, object> parameters = new global::System.Collections.Generic.Dictionary<string, object>();
			global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase> result = new global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase>();
			string likeSearchText = new global::PrivaVia.Database.SearchExpression(searchtext, false).SearchString;
			// The LIKE pattern wraps the untruncated text, prepared by FixSentenceForLikeOperator,
			// in % on both sides so the title can contain it anywhere.
			likeSearchText = "%" + global::PrivaVia.Database.ExtendedSearchExpression.FixSentenceForLikeOperator(searchtext) + "%";
			// Truncation to 1000 characters applies to the full-text expression and to the case
			// number parse below, not to the LIKE pattern built above.
			searchtext = global::PrivaVia.Utility.StringExtensions.StringExtensions.Truncate(searchtext, 1000, "");
			string fullTextSearchText = new global::PrivaVia.Database.SearchExpression(searchtext, true).SearchString;
			string normalizedPartialNumber = "";
			bool isCaseNumber = global::PrivaVia.Product.F2.Common.F2Case.IsValidPartialCaseNumber(searchtext, out normalizedPartialNumber);
			if (isCaseNumber) {
				// @CaseNumber is a prefix pattern for the LIKE subquery; @ExactCaseNumber feeds
				// the exact lookup after the main query.
				parameters["@CaseNumber"] = normalizedPartialNumber + "%";
				parameters["@ExactCaseNumber"] = normalizedPartialNumber;
			}
			// Text that yields no full-text expression returns the empty result without any query,
			// even if it parsed as a case number.
			if (!string.IsNullOrWhiteSpace(fullTextSearchText)) {
				parameters["@SearchText"] = fullTextSearchText;
				parameters["@originalSearchText"] = likeSearchText;
				global::System.Collections.Generic.IEnumerable<string> selectStatements = GetNodeIdSelectStatements(isCaseNumber, ExcludeClosedCasesIfFullCaseSemantics);
				// Example: with the column setting off, the where clause is node.id in
				// (contains-title select UNION like-title select UNION case-number select).
				string whereClause = "node.id in (" + string.Join(" UNION ", selectStatements) + ")";
				global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase> cases = Handler.Read(whereClause, parameters, numbersToFetch, " id desc ", null, null, false);
				if (isCaseNumber) {
					// A second query, limited to one row, looks for the case whose number equals
					// the normalized text.
					global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase> exactMatches = Handler.Read("F2CaseNumber = @ExactCaseNumber", parameters, 1);
					if (exactMatches.Count == 1) {
						// Any copy of the exact match is removed before it is put first, so it
						// appears once. Example: results A, N, B with N the exact match become N,
						// A, B; if N was not among the fetched rows, the list grows to one past
						// numbersToFetch.
						cases = global::System.Linq.Enumerable.ToList<global::PrivaVia.Product.F2.Common.SimpleCase>(global::System.Linq.Enumerable.Where<global::PrivaVia.Product.F2.Common.SimpleCase>(cases, (global::PrivaVia.Product.F2.Common.SimpleCase c) => c.F2CaseNumber != normalizedPartialNumber));
						cases.Insert(0, exactMatches[0]);
					}
				}
				result = cases;
			}
			return result;
		}
		private global::System.Collections.Generic.IEnumerable<string> GetNodeIdSelectStatements(bool isValidPartialCaseNumber, bool ExcludeClosedCasesIfFullCaseSemantics)
		{
			// With SearchForCaseNumbersOnlyInCaseNumberColumn set, text that parses as a case
			// number is searched only in the case number column and other text only in the title;
			// otherwise both title statements and the case number statement are used.
			if ((bool)CaseAppSettings.SearchForCaseNumbersOnlyInCaseNumberColumn)
				return isValidPartialCaseNumber ? GetSelectNodeIdWhereSearchTextInCaseNumberColumn() : GetSelectNodeIdWhereSearchTextInTitleColumn(ExcludeClosedCasesIfFullCaseSemantics);
			return global::System.Linq.Enumerable.Concat<string>(GetSelectNodeIdWhereSearchTextInTitleColumn(ExcludeClosedCasesIfFullCaseSemantics), GetSelectNodeIdWhereSearchTextInCaseNumberColumn());
		}
		private global::System.Collections.Generic.IEnumerable<string> GetSelectNodeIdWhereSearchTextInCaseNumberColumn()
		{
			yield return "select nodeid from f2case where F2CaseNumber like @CaseNumber";
		}
		private global::System.Collections.Generic.IEnumerable<string> GetSelectNodeIdWhereSearchTextInTitleColumn(bool ExcludeClosedCasesIfFullCaseSemantics)
		{
			string excludeClosedCasesSql = !(!ExcludeClosedCasesIfFullCaseSemantics || global::PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::PrivaVia.Product.F2.Common.ISharedSettingsService>().F2CaseClosedSemantics != 0) ? " and Status = 0 " : string.Empty;
			yield return "select nodeid from EsdhCaseBase where contains(title, @SearchText) " + excludeClosedCasesSql;
			yield return "select nodeid from EsdhCaseBase where title like @originalSearchText " + excludeClosedCasesSql;
		}
		public global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.SimpleCase> Read(string whereClause, global::System.Collections.Generic.Dictionary<string, object> parameters, string orderBy, int numbersToFetch)
		{
			return Handler.Read(whereClause, parameters, numbersToFetch, orderBy, null, null, false);
		}
		public global::PrivaVia.Product.F2.Common.SimpleCase Read(long caseNodeId)
		{
			// Reads by key with a prototype that carries only NodeId.
			return Handler.Read(new global::PrivaVia.Product.F2.Common.SimpleCase { NodeId = caseNodeId }, false, true);
		}
	}
}
