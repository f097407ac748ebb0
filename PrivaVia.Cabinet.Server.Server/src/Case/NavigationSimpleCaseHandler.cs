/*
 * Reads NavigationSimpleCase rows through a GenericHandler, by a list of case node ids, by a
 * caller-supplied where clause, or by a single node id. The handler's logging provider is built
 * for the relation name of F2Case.
 */
namespace PrivaVia.Cabinet.Server.Server.Case
{
	public class NavigationSimpleCaseHandler : CaseBaseHandler
	{
		protected global::PrivaVia.Database.Generic.GenericHandler<global::PrivaVia.Product.F2.Common.NavigationSimpleCase> Handler;
		public NavigationSimpleCaseHandler() : base()
		{
			string relationName = global::PrivaVia.Database.Generic.GenericHandler<global::PrivaVia.Product.F2.Common.F2Case>.GetRelationName(typeof(global::PrivaVia.Product.F2.Common.F2Case));
			Handler = new global::PrivaVia.Database.Generic.GenericHandler<global::PrivaVia.Product.F2.Common.NavigationSimpleCase>(this, global::PrivaVia.Cabinet.Server.LoggingProvider.LoggingProviderFactory.Construct(relationName, CurrentUserInfo), null);
		}
		public global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.NavigationSimpleCase> SimpleCaseNodeIdSearch(global::System.Collections.Generic.List<long> nodeIds, int numbersToFetch, bool ExcludeClosedCasesIfFullCaseSemantics)
		{
			// A null or empty id list returns an empty list without a query, so an empty "in ()"
			// never reaches the SQL.
			if (nodeIds == null || nodeIds.Count == 0)
				return new global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.NavigationSimpleCase>();
			global::PrivaVia.Product.F2.Common.ISharedSettingsService settings = global::PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::PrivaVia.Product.F2.Common.ISharedSettingsService>();
			// The status filter is added only when the caller asks to exclude closed cases and the
			// shared F2CaseClosedSemantics setting is 0.
			string statusFilter = !(!ExcludeClosedCasesIfFullCaseSemantics || settings.F2CaseClosedSemantics != 0) ? " and Status = 0 " : "";
			// Example: ids 5 and 9 give node.id in (5,9), highest id first, with at most
			// numbersToFetch rows.
			return Handler.Read("node.id in (" + string.Join(",", nodeIds.ToArray()) + ")" + statusFilter, (global::System.Collections.Generic.Dictionary<string, object>)null, numbersToFetch, " id desc ", null, null, false);
		}
		public global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.NavigationSimpleCase> Read(string whereClause, global::System.Collections.Generic.Dictionary<string, object> parameters, string orderBy, int numbersToFetch)
		{
			return Handler.Read(whereClause, parameters, numbersToFetch, orderBy, null, null, false);
		}
		public global::PrivaVia.Product.F2.Common.NavigationSimpleCase Read(long caseNodeId)
		{
			// Reads by key with a prototype that carries only NodeId.
			return Handler.Read(new global::PrivaVia.Product.F2.Common.NavigationSimpleCase { NodeId = caseNodeId }, false, true);
		}
	}
}
