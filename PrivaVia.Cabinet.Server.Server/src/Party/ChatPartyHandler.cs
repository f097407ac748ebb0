/*
 * Turns party-registry search results into chat party objects. Each public method builds or takes
 * search arguments, runs EsdhPartyHandler.SearchForPartiesInPartyRegistry with the shared user and
 * organization select lists from PartyHandlerUtility, and passes the first table of the result to
 * ReadParties. The single-party and list lookups order by "isExternal, Name". The general Search
 * lets the caller choose the order and the row limit.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public static class ChatPartyHandler
	{
		/// <summary>
		/// Builds one ChatParty per row, keeping the table's row order, and returns an empty list
		/// when the table has no rows. The second constructor argument is always null here.
		/// </summary>
		private static List<ChatParty> ReadParties(DataTable dt)
		{
			List<ChatParty> chatParties = new List<ChatParty>();

			foreach (DataRow row in dt.Rows)
			{
				// OutOfOfficeEnabled and Online fall back to false, and Active falls back to true,
				// when GetIf does not take a value from the row.
				chatParties.Add(new ChatParty
					(
						PartyHandlerUtility.GetIf<int?>("docId", row),
						null,
						PartyHandlerUtility.GetIf<int?>("membershipId", row),
						PartyHandlerUtility.DisplayTitle(row),
						PartyHandlerUtility.Get<bool>("isDistributionList", row),
						PartyHandlerUtility.Get<bool>("isOrganization", row),
						PartyHandlerUtility.Get<string>("name", row),
						PartyHandlerUtility.Get<string>("role", row),
						PartyHandlerUtility.Get<string>("organizationTitle", row),
						PartyHandlerUtility.GetIf<string>("initials", row),
						PartyHandlerUtility.GetIf<string>("eMail", row),
						PartyHandlerUtility.GetIf<bool>("OutOfOfficeEnabled", row, false),
						PartyHandlerUtility.GetIf<string>("OutOfOfficeMessage", row),
						PartyHandlerUtility.GetIf<DateTime?>("OutOfOfficeStartDate", row),
						PartyHandlerUtility.GetIf<DateTime?>("OutOfOfficeEndDate", row),
						PartyHandlerUtility.GetIf<bool>("Active", row, true),
						PartyHandlerUtility.GetIf<bool>("Online", row, false)
					)
				);
			}

			return chatParties;
		}

		/// <summary>
		/// Looks up a single doc id with every result type allowed. ActiveFilter keeps whatever
		/// default the arguments object has, unlike GetChatParties below.
		/// </summary>
		public static ChatParty GetChatPartyFromPartyRegistry(int docId, EsdhUserInfo uinf)
		{
			EsdhPartySearchArguments args = new EsdhPartySearchArguments();
			args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.All;

			args.PartyDocIds = new List<int>() { docId };

			DataTable data = EsdhPartyHandler.SearchForPartiesInPartyRegistry(args, null, "isExternal, Name", PartyHandlerUtility.userSelectList, PartyHandlerUtility.organizationSelectList, uinf).Item1;

			List<ChatParty> chatParties = ReadParties(data);

			// If the search returns several rows for the id, only the first row after the
			// "isExternal, Name" ordering is used. It returns null when nothing matched.
			return chatParties.Count > 0 ? chatParties[0] : null;
		}

		public static List<ChatParty> GetChatParties(IEnumerable<int> docIds, EsdhUserInfo uinf)
		{
			// An empty input returns a new empty list without running a search.
			if (!docIds.Any()) { return new List<ChatParty>(); }
			EsdhPartySearchArguments args = new EsdhPartySearchArguments();
			args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.All;

			args.PartyDocIds = docIds.ToList();

			// The active filter is set to All, so the result does not depend on the default
			// filter.
			args.ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.All;

			DataTable data = EsdhPartyHandler.SearchForPartiesInPartyRegistry(args, null, "isExternal, Name", PartyHandlerUtility.userSelectList, PartyHandlerUtility.organizationSelectList, uinf).Item1;

			List<ChatParty> chatParties = ReadParties(data);

			return chatParties;
		}

		public static List<ChatParty> Search(EsdhPartySearchArguments args, int? maxResults, EsdhUserInfo uinf)
		{
			return Search(args, maxResults, "isExternal, Name",uinf);
		}

		public static List<ChatParty> Search(EsdhPartySearchArguments args, int? maxResults,string orderBy, EsdhUserInfo uinf)
		{
			// The two trailing false arguments are passed through unchanged. Only Item1, the data
			// table, is read, and the second tuple element is discarded.
			DataTable data = EsdhPartyHandler.SearchForPartiesInPartyRegistry(args, maxResults, orderBy, PartyHandlerUtility.userSelectList, PartyHandlerUtility.organizationSelectList, uinf, false, false).Item1;

			List<ChatParty> chatParties = ReadParties(data);
			return chatParties;
		}
	}
}
