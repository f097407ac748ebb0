/*
 * Wraps the party registry search. Callers fill EsdhPartySearchArguments; Search passes them to
 * EsdhPartyHandler.SearchForPartiesInPartyRegistry together with the shared user and organization
 * column lists, and ReadParties turns the returned table into SearchParty objects. The public
 * helpers differ only in the result types, doc ids, active filter, subtree and ordering they set.
 * Distribution list members come from DistributionListService instead of the registry query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public static class SearchPartyHandler
	{
		private static List<SearchParty> ReadParties(DataTable dt)
		{
			var parties = new List<SearchParty>();

			foreach (DataRow row in dt.Rows)
			{
				// Rows are converted in table order. A DBNull Active counts as active, the second
				// constructor argument is always null, and any non-null AccessRestrictedToUnitId
				// becomes true.
				parties.Add(new SearchParty
				            (
				                PartyHandlerUtility.GetIf<int?>("docId", row, null),
				                (long?) null,
				                PartyHandlerUtility.GetIf<int?>("membershipId", row, null),
				                PartyHandlerUtility.DisplayTitle(row),
				                PartyHandlerUtility.Get<string>("name", row),
				                PartyHandlerUtility.GetIfString("initials", row),
				                PartyHandlerUtility.GetIfString("email", row),
				                PartyHandlerUtility.Get<bool>("isDistributionList", row),
				                PartyHandlerUtility.Get<bool>("protectedAddress", row),
				                PartyHandlerUtility.GetIfString("CPRStatusCode", row),
				                PartyHandlerUtility.GetIf<bool>("OutOfOfficeEnabled", row, false),
				                PartyHandlerUtility.GetIf<string>("OutOfOfficeMessage", row, null),
				                PartyHandlerUtility.GetIf<DateTime?>("OutOfOfficeStartDate", row, null),
				                PartyHandlerUtility.GetIf<DateTime?>("OutOfOfficeEndDate", row, null),
				                row["Active"] == DBNull.Value || (bool) row["Active"],
				                PartyHandlerUtility.GetIf("Online", row, false),
				                PartyHandlerUtility.GetIf<int?>("AccessRestrictedToUnitId", row, null) != null
				            ));
			}

			return parties;
		}

		public static List<SearchParty> SearchPartyNameEmailLike(GetAllPartiesSelectionType selectionType, string like, int limit,
		                                                         bool includeDistibutionList, bool includeUsers, bool includeExternal, EsdhUserInfo uinf)
		{
			var searchPartiesArg = new EsdhPartySearchArguments();
			searchPartiesArg.ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeams;

			// XOR clears the flag only when AllButTeams contains it; if it lacked it, this would
			// add it instead. External is cleared with AND NOT, which works either way.
			if (!includeDistibutionList)
				searchPartiesArg.ResultTypes ^= EsdhPartySearchArguments.ResultObjectType.DistributionLists;
			if (!includeUsers)
				searchPartiesArg.ResultTypes ^= EsdhPartySearchArguments.ResultObjectType.Users;
			if (!includeExternal)
				searchPartiesArg.ResultTypes &= ~EsdhPartySearchArguments.ResultObjectType.ExternalParties;

			searchPartiesArg.ToFromField = like;

			if (selectionType == GetAllPartiesSelectionType.TasksAndDistributionLists)
			{
				// The three subtree selection types read AuthorityId.Value, which throws when the
				// user has no authority; other selection types leave the subtree unset.
				searchPartiesArg.SubTreeReferenceOrgId = uinf.AuthorityId.Value;
				searchPartiesArg.SubTreeSelectionType = EsdhPartySearchArguments.SubTreeReferenceType.None;
			}
			else if (selectionType == GetAllPartiesSelectionType.OnlyTasks)
			{
				searchPartiesArg.SubTreeReferenceOrgId = uinf.AuthorityId.Value;
				searchPartiesArg.SubTreeSelectionType = EsdhPartySearchArguments.SubTreeReferenceType.OrgRoles;
			}
			else if (selectionType == GetAllPartiesSelectionType.RoleTemplates)
			{
				searchPartiesArg.SubTreeReferenceOrgId = uinf.AuthorityId.Value;
				searchPartiesArg.SubTreeSelectionType = EsdhPartySearchArguments.SubTreeReferenceType.None;
				// RoleTemplates replaces ResultTypes outright, so the include flags set above have
				// no effect for it.
				searchPartiesArg.ResultTypes = EsdhPartySearchArguments.ResultObjectType.Position;
			}

			searchPartiesArg.ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active;
			searchPartiesArg.FullTextWildcardMode = EsdhPartySearchArguments.FullTextWildcardType.AutoWildcardIfSimpleQuery;

			// A negative limit means no cap: -1 becomes null, while 0 is passed on as 0. Results
			// are ordered by isExternal, then name.
			return Search(searchPartiesArg, limit >= 0 ? limit : (int?)null, "isExternal, name", uinf);
		}

		public static SearchParty GetPartyFromPartyRegistry(int docId, EsdhUserInfo uinf)
		{
			var args = new EsdhPartySearchArguments();
			args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.All;
			args.PartyDocIds = new List<int> {docId};
			// Unlike GetSearchParties, this includes teams and leaves ActiveFilter at its default.
			var result = Search(args, null, uinf);

			return result.Count > 0 ? result[0] : null;
		}

		public static SearchParty GetPartyFromPartyRegistry(int docId, int? membershipId, EsdhUserInfo uinf)
		{
			var args = new EsdhPartySearchArguments();
			args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.All;
			args.PartyDocIds = new List<int> {docId};
			List<SearchParty> parties = Search(args, null, uinf);

			// One doc id can return several rows with different membership ids. For docId 7 with
			// rows for memberships 3 and 4, membershipId 4 returns the second row; with no
			// membershipId, the first row is returned.
			if (membershipId.HasValue) parties = parties.Where(p => p.MembershipId == membershipId.Value).ToList();

			return parties.Count > 0 ? parties[0] : null;
		}
		
		public static List<SearchParty> GetSearchParties(IEnumerable<int> docIds, EsdhUserInfo uinf)
		{
			var args = new EsdhPartySearchArguments();
			args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeams;
			args.PartyDocIds = docIds.ToList();
			// The All filter includes inactive parties; docIds is enumerated once into the list.
			args.ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.All;
			var result = Search(args, null, uinf);

			return result;
		}

		public static List<SearchParty> GetSearchPartiesFromDistributionList(int distributionListDocId)
		{
			var expandedList = new Server.DistributionList.DistributionListService().ExpandDistributionList(distributionListDocId, false, false, true);
			// Each member is wrapped from the expanded EsdhParty objects, not read from registry
			// rows.
			return expandedList.Select(esdhParty => new SearchParty(esdhParty)).ToList();
		}

		public static List<SearchParty> Search(EsdhPartySearchArguments args, int? maxResults, EsdhUserInfo uinf)
		{
			// The default ordering puts the isExternal value first and name second.
			return Search(args, maxResults, "isExternal, Name", uinf);
		}

		public static List<SearchParty> Search(EsdhPartySearchArguments args, int? maxResults, string orderBy, EsdhUserInfo uinf)
		{
			// Only the first item of the returned tuple, the data table, is used.
			var parties = EsdhPartyHandler.SearchForPartiesInPartyRegistry(args, maxResults, orderBy, PartyHandlerUtility.userSelectList, PartyHandlerUtility.organizationSelectList, uinf);
			var searchParties = ReadParties(parties.Item1);

			return searchParties;
		}
	}
}
