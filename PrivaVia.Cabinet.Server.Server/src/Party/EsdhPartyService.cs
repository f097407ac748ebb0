/*
 * Service entry points for party lookups and CPR queries that add event logging around the
 * underlying handlers. Searches are logged before they run. Single-party lookups write a GetParty
 * event only when a party is found. CPR queries create one event id per call so that the query
 * entry and the entries for its results share that id. Extra emails for organizations are added
 * only when shared mailboxes are licensed, and that flag is read once and cached in a static
 * field.
 */
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.EventLog;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CPR;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.ExtraEmails;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public class EsdhPartyService
	{
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(EsdhPartyService));

		#region F2 2012.0
		/// <summary>
		/// The search arguments are logged before the search runs, so a log entry is written even
		/// if the search returns nothing.
		/// </summary>
		public static List<EsdhParty> Search(EsdhPartySearchArguments args, int? maxResults, string orderBy, EsdhUserInfo uinf)
		{
			PartySearchEventLogHandler logHandler = new PartySearchEventLogHandler();
			logHandler.CreateLogEntry(null, args);

			return EsdhPartyHandler.Search(args, maxResults, orderBy, uinf);
		}

		public static (DataTable, Dictionary<int, List<List<SearchTemplateSearchValue>>>) SearchForPartiesInPartyRegistry(EsdhPartySearchArguments args, int? maxResults, string orderBy, string userSelectList, string organizationSelectList)
		{
			PartySearchEventLogHandler logHandler = new PartySearchEventLogHandler();
			logHandler.CreateLogEntry(null, args);

			// Unlike the other methods, this one takes no user argument and uses the current user
			// resolved from the container.
			return EsdhPartyHandler.SearchForPartiesInPartyRegistry(args, maxResults, orderBy, userSelectList, organizationSelectList, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo);
		}
		#endregion
		/// <summary>
		/// Defaults onlyIfActive to true and does not fetch extra emails.
		/// </summary>
		public static EsdhParty GetPartyFromPartyRegistry(int docId, int? membershipId, EsdhUserInfo uinf)
		{
			EsdhParty retVal = GetPartyFromPartyRegistry(docId, membershipId, true, uinf);

			return retVal;
		}

		/// <summary>
		/// A GetParty event is logged only when a party is found, and it records the party's doc id
		/// and CVR/CPR value.
		/// </summary>
		public static EsdhParty GetPartyFromPartyRegistry(int docId, int? membershipId, bool onlyIfActive, EsdhUserInfo uinf, bool fetchExtraEmails = false)
		{
			EsdhParty party = EsdhPartyHandler.GetPartyFromPartyRegistry(docId, membershipId, uinf, onlyIfActive);
			if (party != null)
			{
				PartyEventLogHandler logHandler = new PartyEventLogHandler();
				logHandler.CreateLogEntry(null, party.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, party.CVRCPR);
			}
			// After the extra emails are loaded, the register's own name and email are copied into
			// the FromPartyRegister properties. This copy happens whenever fetchExtraEmails is
			// true, even if FetchExtraEmails skipped the party.
			if (fetchExtraEmails && party != null)
			{
				FetchExtraEmails(party);
				party.NameFromPartyRegister = party.Name;
				party.EMailFromPartyRegister = party.EMail;
			}
			return party;
		}

		/// <summary>
		/// onlyActiveMemberships is passed through to the handler, and a found user is logged like
		/// any other party.
		/// </summary>
		public static EsdhParty GetUserByMembershipId(int membershipId, UserInfo userInfo, bool onlyActiveMemberships = true)
		{
			EsdhParty party = EsdhPartyHandler.GetUserByMembershipId(membershipId, userInfo, onlyActiveMemberships);
			if (party != null)
			{
				PartyEventLogHandler logHandler = new PartyEventLogHandler();
				logHandler.CreateLogEntry(null, party.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, party.CVRCPR);
			}
			return party;
		}

		/// <summary>
		/// Resolves a party by synchronization key and logs a GetParty event when one is found.
		/// </summary>
		public static EsdhParty GetPartyFromSynchronizationKey(string syncKey, EsdhUserInfo uinf)
		{
			EsdhParty party = EsdhPartyHandler.GetPartyFromSynchronizationKey(syncKey, uinf);
			if (party != null)
			{
				PartyEventLogHandler logHandler = new PartyEventLogHandler();
				logHandler.CreateLogEntry(null, party.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, party.CVRCPR);
			}
			return party;
		}

		#region F2 2012.0
		/// <summary>
		/// Retrieves a party from party register, while checking the ResultObjectType with the retrieved party.
		/// </summary>
		/// <returns>Null of no party could be found, the party if it is of the correct ResultObjectType, otherwise null</returns>
		public static EsdhParty GetNullablePartyFromSearchIdWithParent(int searchId, int? parentSearchId, EsdhPartySearchArguments.ResultObjectType type, EsdhUserInfo uinf)
		{
			// The found party is checked against the requested type before anything is logged. A
			// type mismatch is logged as an error and returns null, and no GetParty event is
			// written for it.
			EsdhParty result = EsdhPartyHandler.GetNullablePartyFromSearchId(searchId, parentSearchId, uinf);

			if (result != null)
			{
				if (!CheckPartyType(result, type))
				{
					Logger.Error($"The party found with DocSearchId: '{searchId}' is not of type: '{type}'");
					return null;
				}

				PartyEventLogHandler logHandler = new PartyEventLogHandler();
				logHandler.CreateLogEntry(null, result.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, result.CVRCPR);
			}

			return result;
		}

		/// <summary>
		/// Retrieves a party from party register without access check
		/// </summary>
		public static EsdhParty GetNullableAccessGroupWithoutAccessCheck(int searchId, EsdhPartySearchArguments.ResultObjectType type, EsdhUserInfo uinf)
		{
			// Follows the same type check and logging as the method above, but the lookup goes
			// through the handler's access-group path, which takes no parent id.
			EsdhParty result = EsdhPartyHandler.GetNullableAccessGroupWithoutAccessCheck(searchId, uinf);

			if (result != null)
			{
				if (!CheckPartyType(result, type))
				{
					Logger.Error($"The party found with DocSearchId: '{searchId}' is not of type: '{type}'");
					return null;
				}

				PartyEventLogHandler logHandler = new PartyEventLogHandler();
				logHandler.CreateLogEntry(null, result.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, result.CVRCPR);
			}

			return result;
		}
		/// <summary>
		/// Maps each result type to the party flags it requires. For example, ExternalParties
		/// accepts an external party only if it is not private, and TopOrganization accepts only
		/// non-external organizations.
		/// </summary>
		private static bool CheckPartyType(EsdhParty party, EsdhPartySearchArguments.ResultObjectType type)
		{
			switch (type)
			{
				case EsdhPartySearchArguments.ResultObjectType.Users:
					return party.IsUser;
				case EsdhPartySearchArguments.ResultObjectType.ExternalParties:
					return party.IsExternal && !party.IsPrivate;
				case EsdhPartySearchArguments.ResultObjectType.Teams:
					return party.IsTeam;
				case EsdhPartySearchArguments.ResultObjectType.TopOrganization:
					return party.IsOrganization && !party.IsExternal;
				case EsdhPartySearchArguments.ResultObjectType.DistributionLists:
					return party.IsDistributionList;
				case EsdhPartySearchArguments.ResultObjectType.AccessGroups:
					return party.IsAccessGroup;
				// Any type not listed, including All, fails the check, so callers passing All get
				// null back.
				default:
					return false;
			}
		}
		#endregion

		/// <summary>
		/// Retrieves a party from party register
		/// </summary>
		public static EsdhParty GetPartyFromSearchId(int searchId, EsdhUserInfo uinf)
		{
			EsdhParty retVal = EsdhPartyHandler.GetPartyFromSearchId(searchId, uinf);

			if (retVal != null)
			{
				PartyEventLogHandler logHandler = new PartyEventLogHandler();
				logHandler.CreateLogEntry(null, retVal.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, retVal.CVRCPR);
			}

			return retVal;
		}

		/// <summary>
		/// Returns info about a specific CPR number
		/// </summary>
		public static GetDataFromCPRDTO GetDataFromCPR(GetDataFromCPRArgs args)
		{
			// One event id ties together the CPR search entry and the party entry written below.
			Guid eventId = Guid.NewGuid();

			EventLogBaseHandler logHandler = new EventLogBaseHandler();
			logHandler.CreateLogEntry(eventId, EventLogDTO.EventLogTypes.CPRSearch, args.CPR);

			GetDataFromCPRDTO retVal = new F2OrganizationCPRService().GetDataFromCPR(args);
			// A party entry is logged only when the CPR lookup returned a party.
			if (retVal.Party != null)
			{
				PartyEventLogHandler partyLogHandler = new PartyEventLogHandler();
				partyLogHandler.CreateLogEntry(eventId, retVal.Party.DocId.Value, PartyEventLogHandler.PartyEventType.FetchPartyFromCPR, null, retVal.Party.CVRCPR);
			}

			return retVal;
		}

		public static FindCPRFromAddressDTO FindCPRFromAddress(FindCPRFromAddressArgs args)
		{
			// The search entry records the name, address and postal code used for the lookup,
			// under a new event id.
			Guid eventId = Guid.NewGuid();

			EventLogBaseHandler logHandler = new EventLogBaseHandler();
			logHandler.CreateLogEntry(eventId, EventLogDTO.EventLogTypes.CPRSearch, String.Format("CPR lookup: Name={0};Address={1},PostalCode={2}", args.Name, args.Address, args.PostalCode));

			FindCPRFromAddressDTO retVal = new F2OrganizationCPRService().FindCPRFromAddress(args);
			// Each returned CPR number gets its own CPRSearchResult entry under the same event id
			// as the search.
			foreach (CPRResultDTO result in retVal.Results)
			{
				new EventLogBaseHandler().CreateLogEntry(eventId, EventLogDTO.EventLogTypes.CPRSearchResult, result.CPR);
			}

			return retVal;
		}
		#region F2 2011.1
		/// <summary>
		/// Get the party registred in a specific node
		/// </summary>
		public static EsdhParty GetNodeParty(GetNodePartyArgs args, EsdhUserInfo uinf)
		{
			// Only NodePartyId is read from the arguments, and no event is logged.
			return EsdhPartyHandler.GetNodeParty(args.NodePartyId, uinf);
		}
		#endregion

		private static bool SharedMailboxesLicensed
		{
			get
			{
				// The first read asks LicenseService and stores the answer. Later reads reuse the
				// stored value for as long as the static field lives.
				if (_sharedMailboxesLicensed is null) _sharedMailboxesLicensed = new LicenseService().LicenseInformation.SharedMailboxesLicensed;
				return _sharedMailboxesLicensed.Value;
			}
		}

		/// <summary>
		/// private _field used to hold value of SharedMailboxesLicensed property
		/// </summary>
		private static bool? _sharedMailboxesLicensed;

		private static void FetchExtraEmails(EsdhParty party)
		{
			// Extra emails are loaded only for licensed, non-extra-email organizations that have a
			// doc id. In every other case ExtraEmails is left unchanged.
			if (SharedMailboxesLicensed && 
				party != null && 
				party.IsOrganization && 
				!party.IsExtraEmail && 
				party.DocId.HasValue)
				party.ExtraEmails = new ExtraEmailsService().GetExtraEmails((int)party.DocId);
		}
	}
}
