/*
 * Resolves e-mail addresses, search ids and CVR/CPR values to party records, and reads the user's
 * distribution lists. E-mail lookups run a party Search and then narrow the result to one party,
 * using MostImportantInternalParty or the first row. When nothing matches and the caller allows
 * it, they build an unsaved placeholder external organization instead. GetEmailParties handles one
 * message: it resolves the sender first, then each reply-to, to, cc and bcc address, and checks
 * extra-email records before the party search. The search-id lookups differ only in whether a
 * missing or ambiguous match throws or returns null, and distribution lists come from one direct
 * SQL query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.ExtraEmails;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DistributionList.Helpers;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Utility;


namespace PrivaVia.Cabinet.Server.Server
{
    public static partial class EsdhPartyHandler
    {
        /// <summary>
        /// Returns every match when all is true; otherwise returns a single-element list. Returns a
        /// one-element placeholder list when nothing is found and objectIfNotInDb is set, and null
        /// otherwise.
        /// </summary>
        public static List<EsdhParty> GetPartyFromEmail(string email, string name, int? organizationNo, bool onlyActive, bool objectIfNotInDb, bool all, bool matchCurrentUser, EsdhUserInfo uinf)
        {
            string orderBy = null;
            // When inactive parties are included, active ones sort first, then later docActiveTo.
            // In both cases internal rows precede external and non-private precede private. That
            // order decides which row parties[0] picks below.
            if (!onlyActive)
                orderBy = " partyActive DESC, docActiveTo DESC, isExternal ASC, isPrivate ASC";
            else
                orderBy = " isExternal ASC, isPrivate ASC";

            List<EsdhParty> parties = new List<EsdhParty>();
            // An empty e-mail skips the search entirely. The method can still return a placeholder
            // built from the name alone.
            if (!string.IsNullOrEmpty(email))
            {
                EsdhPartySearchArguments args = new EsdhPartySearchArguments()
                {
                    ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeamsAndAccessGroups,
                    ActiveFilter = onlyActive ? EsdhPartySearchArguments.ActiveFilterType.Active : EsdhPartySearchArguments.ActiveFilterType.All,
                    Email = email,
                    EmailSearchExplicit = true,
                    RelatedOrganizationDocSearchId = organizationNo

                };
                parties = Search(args, null, orderBy, uinf, false);
            }

            List<EsdhParty> res = new List<EsdhParty>();
            if (parties.Count > 0)
            {
                // With all false and several matches, a shared internal party wins. Otherwise the
                // first row in orderBy order is used.
                if (!all && parties.Count > 1)
                {
                    EsdhParty esdhParty = MostImportantInternalParty(parties);
                    if (esdhParty != null)
                    {
                        res.Add(esdhParty);
                        return res;
                    }
                    res.Add(parties[0]);
                    return res;
                }
                return parties;
            }
            if (objectIfNotInDb)
            {
                // Even with objectIfNotInDb set, there is nothing to build a placeholder from when
                // both the e-mail and the name are empty, so the result is null rather than an
                // empty list.
                if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(name)) return null;
                if (string.IsNullOrEmpty(email)) email = "";
                if (string.IsNullOrEmpty(name)) name = email;
                // The placeholder is an external organization titled "Unknown" and marked active.
                // Its text fields are set to empty strings rather than left null, so later code
                // reading them gets empty values.
                var party = new EsdhParty()
                {
                    IsOrganization = true,
                    IsExternal = true,
                    Name = name,
                    OrganizationTitle = _("Unknown"),
                    EMail = email,
                    PartyActive = true,
                    NodePartyActive = true,

                    ContactPerson = "",
                    AddressCo = "",
                    AddressRoadName = "",
                    AddressHouseNumber = "",
                    AddressHouseLetter = "",
                    AddressFloor = "",
                    AddressDoor = "",
                    Address1 = "",
                    Address2 = "",
                    CountryCode = "",
                    CVRCPR = "",
                    PostalCode = "",
                    City = "",
                    Phone = "",
                    MobilePhone = "",
                    Local = "",
                    PrivatePhone = "",
                    Telefax = "",
                    Web = "",
                    Role = ""
                };
                res.Add(party);
                return res;
            }
            return null;
        }

        /// <summary>
        /// Convenience overload with no related-organization filter; it forwards to the
        /// seven-argument overload below with organizationNo null.
        /// </summary>
        public static EsdhParty GetPartyFromEmail(string email, string name, bool onlyActive, bool objectIfNotInDb, bool matchCurrentUser, EsdhUserInfo uinf)
        {
            return GetPartyFromEmail(email, name, null, onlyActive, objectIfNotInDb, matchCurrentUser, uinf);
        }

        public static EsdhParty GetPartyFromEmail(string email, string name, int? organizationNo, bool onlyActive, bool objectIfNotInDb, bool matchCurrentUser, EsdhUserInfo uinf)
        {
            List<EsdhParty> parties = null;
            // The setting is passed as the all flag. When it is false, the list call has already
            // reduced several matches to one, so only the else branch below is reached.
            bool allowSameMail = EsdhPartyAppSettings.AllowSameEmailForMultipleParties;
            parties = GetPartyFromEmail(email, name, organizationNo, onlyActive, objectIfNotInDb, allowSameMail, matchCurrentUser, uinf);

            // A null list arrives when nothing matched and either objectIfNotInDb was false or
            // both e-mail and name were empty.
            if (parties != null && parties.Count > 0)
            {
                if (allowSameMail && parties.Count > 1)
                {
                    // When several parties share the address, the current user wins if the user's
                    // own e-mail matches any of them. In that case the user's party is returned,
                    // not the matched list entry.
                    if (matchCurrentUser)
                    {
                        // OrganizationId.Value throws InvalidOperationException when the user info
                        // has no organization, so this path requires one.
                        EsdhParty party = GetUserAsEsdhParty(uinf.OrganizationId.Value, UserHandler.GetUserId(uinf), uinf, false, false);
                        if (party != null)
                        {
                            foreach (EsdhParty besoegendeOrganisation in parties)
                            {
                                if (besoegendeOrganisation.EMail != null && party.EMail != null && besoegendeOrganisation.EMail.ToLower() == party.EMail.ToLower())
                                {
                                    return party;
                                }
                            }

                        }
                    }
                    // Without objectIfNotInDb, an ambiguous address resolves to null rather than
                    // to an arbitrary row.
                    if (!objectIfNotInDb) return null;
                    // A shared internal party is preferred. Otherwise a placeholder is built, even
                    // though real matches exist, because no single match can be chosen.
                    EsdhParty esdhParty = MostImportantInternalParty(parties);
                    if (esdhParty != null) return esdhParty;
                    if (string.IsNullOrEmpty(email)) email = "";
                    if (string.IsNullOrEmpty(name)) name = email;
                    var party2 = new EsdhParty()
                    {
                        IsOrganization = true,
                        IsExternal = true,
                        Name = name,
                        OrganizationTitle = _("Unknown"),
                        EMail = email,
                        PartyActive = true,
                        NodePartyActive = true,

                        ContactPerson = "",
                        AddressCo = "",
                        AddressRoadName = "",
                        AddressHouseNumber = "",
                        AddressHouseLetter = "",
                        AddressFloor = "",
                        AddressDoor = "",
                        Address1 = "",
                        Address2 = "",
                        CountryCode = "",
                        CVRCPR = "",
                        PostalCode = "",
                        City = "",
                        Phone = "",
                        MobilePhone = "",
                        Local = "",
                        PrivatePhone = "",
                        Telefax = "",
                        Web = "",
                        Role = ""
                    };
                    return party2;
                }
                else
                {
                    // Reached when the list holds one match, or one placeholder, or when several
                    // matches are allowed but only one was found.
                    return parties[0];
                }
            }
            return null;
        }

        public static bool ExistsPartyWithEmail(string email, EsdhUserInfo uinf)
        {
            var parties = GetPartiesFromEmail(email, null, true, false, uinf);
            // The null-conditional comparison treats a null list as no match, because null > 0
            // evaluates to false.
            return parties?.Count > 0;
        }

        public static bool ExitsPartyWithCVRCPR(string cvrcvp, string cvrp, EsdhUserInfo uinf)
        {
            // A null result counts as not existing, as in ExistsPartyWithEmail.
            return GetPartiesFromCVRCPR(cvrcvp, cvrp, uinf)?.Count > 0;
        }

        public static List<EsdhParty> GetPartiesFromEmail(string email, string name, bool onlyActive, bool objectIfNotInDb, EsdhUserInfo uinf)
        {
            return GetPartyFromEmail(email, name, onlyActive, objectIfNotInDb, true, false, uinf);
        }

        public static EsdhParty ReceiverIsExtraEmail(string mailAddress, EsdhUserInfo uinf)
        {
            EsdhParty esdhparty = null;
            // Only the first extra-email record for the address is used if several exist.
            var extraEmailobj = new ExtraEmailHandler(uinf).GetExtraEmailFromEmail(mailAddress);
            if (extraEmailobj.Count > 0)
            {

                ExtraEmail extraEmailRow = extraEmailobj.First();
                if (extraEmailRow != null)
                {
                    // The extra e-mail's owning organization is loaded by DocId. Its name and
                    // address are then overwritten with the extra e-mail's own values, so the
                    // party shows the addressed mailbox rather than the organization's main
                    // e-mail.
                    esdhparty = GetOrganizationAsEsdhParty(extraEmailRow.DocId, uinf, true);
                    if (esdhparty != null)
                    {
                        esdhparty.Name = extraEmailRow.Name;
                        esdhparty.EMail = extraEmailRow.Email;
                        esdhparty.IsExtraEmail = true;
                    }
                }
            }
            // Null when there is no extra-email record or when its organization could not be
            // loaded. The caller then falls back to the ordinary party search.
            return esdhparty;
        }

        public static List<EsdhParty> GetEmailParties(SimpleEmail simpelmail, string senderMail, string senderName, bool matchCurrentUser, EsdhUserInfo uinf)
        {
            List<EsdhParty> res = new List<EsdhParty>();
            // The sender is looked up among active parties only, and a placeholder is allowed, so
            // an unknown sender still produces an entry unless both address and name are empty.
            var senderParty = GetPartyFromEmail(StringUtility.Utility.StripControlCharacters(senderMail), StringUtility.Utility.StripControlCharacters(senderName), true, true, matchCurrentUser, uinf);
            if (senderParty != null)
            {
                senderParty.Type = PartyType.Sender;
                senderParty.IsSender = true;
                // When the mail was sent on behalf of someone, the actual From address and name
                // are kept on the sender party as the sending mailbox.
                if (!string.IsNullOrEmpty(simpelmail.SentOnBehalfOfEmailAddress)) senderParty.SentByEmailAdress = StringUtility.Utility.StripControlCharacters(simpelmail.From);
                if (!string.IsNullOrEmpty(simpelmail.SentOnBehalfOfName)) senderParty.SentByName = StringUtility.Utility.StripControlCharacters(simpelmail.FromName);
                res.Add(senderParty);
            }

            // Reply-to parties are passed isReceiver false, unlike to, cc and bcc. The list order
            // is sender, reply-to, to, cc, bcc, and an address appearing in several fields
            // produces one entry per occurrence.
            foreach (var replyTo in simpelmail.ReplyTo)
                PopulateParties(res, replyTo, PartyType.ReplyTo, matchCurrentUser, uinf, false);
            foreach (var to in simpelmail.To)
                PopulateParties(res, to, PartyType.Receiver, matchCurrentUser, uinf);
            foreach (var cc in simpelmail.Cc)
                PopulateParties(res, cc, PartyType.CopyTo, matchCurrentUser, uinf);
            foreach (var bcc in simpelmail.Bcc)
                PopulateParties(res, bcc, PartyType.BCCReceiver, matchCurrentUser, uinf);

            return res;
        }

        /// <summary>
        /// Find receiver, if it is an extraEmail. Else searches the database for receivers 
        /// </summary>
        private static void PopulateParties(List<EsdhParty> parties, string email, PartyType type, bool matchCurrentUser, EsdhUserInfo uinf, bool isReceiver = true)
        {
            // The receiver string is split into address and display name before lookup. Unlike the
            // sender, these values are not stripped of control characters here.
            var mailAdress = SimpleEmail.GetEmailFromRecieverString(email);
            var name = SimpleEmail.GetNameFromRecieverString(email);
            EsdhParty receiver = ReceiverIsExtraEmail(mailAdress, uinf);

            // Extra-email records take precedence over stored parties. The fallback allows
            // placeholders, so receiver is null only when the search yields nothing usable.
            receiver = receiver ?? GetPartyFromEmail(mailAdress, name, true, true, matchCurrentUser, uinf);
            if (receiver != null)
            {
                receiver.Type = type;
                receiver.IsReceiver = isReceiver;
                parties.Add(receiver);
            }
        }

        /// <summary>
        /// Returns a party only when all internal (non-external) rows share one DocId; otherwise it
        /// returns null. A null DocId counts as its own distinct value. For example, internal rows
        /// with DocIds 7 and 8 give null.
        /// </summary>
        private static EsdhParty MostImportantInternalParty(List<EsdhParty> parties)
        {
            // Deferred LINQ query: every Any, Count and FirstOrDefault below re-enumerates the
            // list. This is correct only because parties is not modified meanwhile.
            var internalParties = parties.Where(p => !p.IsExternal);

            if (internalParties.Any() && internalParties.Select(p => p.DocId).Distinct().Count() == 1)
            {
                EsdhParty party = internalParties.FirstOrDefault(p => p.DocId.HasValue);

                // With exactly one internal row, that row is returned if it has a DocId. Otherwise
                // FirstOrDefault found nothing and null is returned.
                if (internalParties.Count() == 1) return party;

                if (party != null)
                {
                    // Several internal rows for one organization DocId are interchangeable, so the
                    // first is taken.
                    if (party.IsOrganization) return party;

                    // For a user with several membership rows, the user's default membership picks
                    // the row. Example: DocId 7 with rows for memberships 10 and 11 and default 11
                    // returns the membership-11 row. Without a default, or if no row matches it,
                    // the first row is returned.
                    int staffId = UserHandler.GetStaffId(party.DocId.Value);
                    int? membershipId = F2.F2UserSettingsHandler.GetDefaultMembershipIdForUser(staffId);
                    if (membershipId != null)
                    {
                        var membershipParty = internalParties.FirstOrDefault(p => p.MembershipId == membershipId.Value);
                        return membershipParty ?? party;
                    }
                    return party;
                }
            }

            return null;
        }

        public static EsdhParty GetPartyFromSearchId(int searchId, EsdhUserInfo uinf)
        {
            List<EsdhParty> parties = GetPartyFromSearchIdHelper(searchId, uinf);
            if (parties.Count == 0)
            {
                // Throws MissingResourceException instead of returning null;
                // GetNullablePartyFromSearchId is the non-throwing variant.
                throw new MissingResourceException(_("No party with party number {0}", searchId));
            }
            return parties[0];
        }

        public static EsdhParty GetNullablePartyFromSearchId(int searchId, EsdhUserInfo uinf)
        {
            List<EsdhParty> parties = GetPartyFromSearchIdHelper(searchId, uinf);
            if (parties.Count == 0)
            {
                return null;
            }
            return parties[0];
        }

        private static List<EsdhParty> GetPartyFromSearchIdHelper(int searchId, EsdhUserInfo uinf)
        {
            return Search(new EsdhPartySearchArguments() { DocSearchId = searchId, ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeams }, 1, uinf);
        }

        /// <summary>
        /// Unlike the helper above, this search does not restrict security groups to those the user
        /// is a member of. It also passes true as Search's last argument, where the e-mail lookup
        /// passes false.
        /// </summary>
        public static EsdhParty GetNullableAccessGroupWithoutAccessCheck(int searchId, EsdhUserInfo uinf)
        {
            EsdhPartySearchArguments args = new EsdhPartySearchArguments()
            {
                DocSearchId = searchId,
                ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeams,
                ReturnOnlySecurityGroupsUserAreMemberOff = false
            };
            List<EsdhParty> parties = Search(args, 1, null, uinf, true);
            if (parties.Count == 0)
            {
                return null;
            }
            return parties[0];
        }

        /// <summary>
        /// Zero matches always throw. Several matches throw only for the WithOrganization kind; for
        /// other kinds the first row is returned. The message names the organization number when
        /// one was given.
        /// </summary>
        public static EsdhParty GetPartyFromSearchId(int searchId, int? relatedOrganizationSearchId, EsdhUserInfo uinf, PartyReference.PartyReferenceKind kind)
        {
            List<EsdhParty> parties = GetPartiesFromSearchIdHelper(searchId, relatedOrganizationSearchId, uinf);
            if (parties.Count == 0)
            {
                if (relatedOrganizationSearchId.HasValue)
                    throw new MissingResourceException(_("No party with party number {0} and organization number {1}", searchId, relatedOrganizationSearchId.Value));
                throw new MissingResourceException(_("No party with party number {0}", searchId));
            }
            if (parties.Count > 1 && kind == PartyReference.PartyReferenceKind.WithOrganization)
            {
                if (relatedOrganizationSearchId.HasValue)
                    throw new MissingResourceException(_("More than one party with party number {0} and organization number {1}", searchId, relatedOrganizationSearchId.Value));
                throw new MissingResourceException(_("More than one party with party number {0}", searchId));
            }
            return parties[0];
        }

        public static EsdhParty GetNullablePartyFromSearchId(int searchId, int? relatedOrganizationSearchId, EsdhUserInfo uinf)
        {
            return GetPartiesFromSearchIdHelper(searchId, relatedOrganizationSearchId, uinf).FirstOrDefault();
        }

        /// <summary>
        /// Get an active user or unit using search id
        /// </summary>
        /// <param name="docSearchId">DocId or SearchId of the party to get.</param>
        /// <returns>The EsdhParty matching the given searchId. null if no matching party found.</returns>
        public static EsdhParty GetActiveUserOrUnitUsingSearchId(int docSearchId, EsdhUserInfo uinf)
        {
            // The single id is wrapped in an array. PickOne is passed as the membership selection,
            // and an empty result yields null.
            return GetActiveUsersOrUnitsUsingSearchIds(new int[]{docSearchId}, EsdhPartySearchArguments.UserMembershipSelectionType.PickOne, uinf).FirstOrDefault();
        }

        /// <summary>
        /// Get a list of parties (if active) from their docSearchId. 
        /// </summary>
        /// <param name="docSearchIds">DocIds or searchIds.</param>
        /// <returns>Matching parties.</returns>
        public static List<EsdhParty> GetActiveUsersOrUnitsUsingSearchIds(IEnumerable<int> docSearchIds, EsdhPartySearchArguments.UserMembershipSelectionType membershipSelection, EsdhUserInfo uinf)
        {
            EsdhPartySearchArguments args = new EsdhPartySearchArguments()
            {
                ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active,
                DocSearchIds = docSearchIds.ToList(),
                MembershipSelection = membershipSelection,
                ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeamsAndAccessGroups
            };
            // Only active parties are returned, and teams and access groups are excluded from the
            // result types. Ids with no active match simply do not appear, so the result can be
            // shorter than the input.
            return Search(args, null, uinf);
        }

        /// <summary>
        /// Includes inactive parties by default; includeOnlyActive narrows the search to active
        /// ones. Search receives 2 here where the single-id helpers pass 1.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromSearchIdHelper(int searchId, int? relatedOrganizationSearchId, EsdhUserInfo uinf, bool includeOnlyActive = false)
        {
            EsdhPartySearchArguments args = new EsdhPartySearchArguments()
            {
                DocSearchId = searchId,
                RelatedOrganizationDocSearchId = relatedOrganizationSearchId,
                ResultTypes = EsdhPartySearchArguments.ResultObjectType.AllButTeams,
                ActiveFilter = includeOnlyActive ? EsdhPartySearchArguments.ActiveFilterType.Active : EsdhPartySearchArguments.ActiveFilterType.All
            };

            return Search(args, 2, uinf);
        }

        /// <summary>
        /// Retrieves the DistributionLists for a given user, both public and private lists.
        /// </summary>
        public static List<DistributionListInfo> GetDistributionLists(EsdhUserInfo uinf, bool includeDeactivatedLists)
        {
            // Private lists are lists whose parent organisation the user holds a membership in
            // with the address-list-owner trust code. Public lists are lists whose parent organisation lies on the
            // path returned by PathToOrganization for the current organisation. UNION also drops
            // identical rows, so a list found by both branches with the same IsPrivate value
            // appears once. A list found by both branches with different IsPrivate values appears
            // twice.
            string statement = @"
        -- Private distributionLists
        SELECT DistributionList.OrganizationId DocId, 
               DistributionList.docTitle Name, 
               DistributionList.synchronizationKey SynchronizationKey, 
               1 IsPrivate,
               DistributionList.docActive IsActive
        FROM organization DistributionList
          JOIN Membership
		        ON Membership.orgId = DistributionList.organizationparentOrgId
          JOIN organizationType 
		        ON organizationType.Name = DistributionList.organizationType 
		        AND iscontactgroup = 1
        WHERE StaffId = @StaffId
          " + (includeDeactivatedLists ? string.Empty : "AND DistributionList.docActive = 1") + @"
          AND membership.trustcode=" + (int)TrustCodes.ADDRESSELISTOWNER + @"
       
        UNION

        -- Public distributionLists       
        SELECT distributionList.OrganizationId DocId, 
               distributionList.docTitle Name, 
               distributionList.synchronizationKey SynchronizationKey, 
               0 IsPrivate,
               distributionList.docActive IsActive
        FROM organization distributionList 
          JOIN Organization distributionListOrg 
		        ON distributionList.organizationParentOrgId = distributionListOrg.organizationId
          JOIN organizationType 
		        ON organizationType.Name = DistributionList.organizationType 
		        AND iscontactgroup = 1
		        AND distributionListOrg.id in (SELECT id FROM  dbo.PathToOrganization(@CurrentOrganizationId))
          " + (includeDeactivatedLists ? string.Empty : "WHERE distributionList.docActive = 1");

            // Both parameters come from the user info. The trust code and the optional active
            // filter are concatenated into the SQL text above, and neither comes from
            // caller-supplied strings.
            var dbHandler = new DBHandler();
            SqlCommand sqlComm = dbHandler.BuildCommand(statement);
            sqlComm.Parameters.AddWithValue("@CurrentOrganizationId", uinf.OrganizationId);
            sqlComm.Parameters.AddWithValue("@StaffId", uinf.StaffId);
            // The UNION produces a single result set, so only the first table is read.
            var dataTable = dbHandler.SqlQuery(sqlComm).Tables[0];

            var result = new List<DistributionListInfo>(dataTable.Rows.Count);
            foreach (DataRow row in dataTable.Rows)
            {
                // DocId and the string columns become null on DBNull via as. IsPrivate is the
                // literal 1 or 0 from the SELECT, compared to 1 to produce a bool.
                result.Add(new DistributionListInfo(
                    row["DocId"] as int?,
                    row["Name"] as string,
                    row["SynchronizationKey"] as string,
                    (int)row["IsPrivate"] == 1,
                    (int)row["IsActive"] == 1));
            }

            return result;
        }

        public static EsdhParty GetPartyFromCVRCPR(string cvrcpr, string cvrp, EsdhUserInfo uinf)
        {
            var parties = GetPartiesFromCVRCPR(cvrcpr, cvrp, uinf);
            // Returns a party only for exactly one match. Zero matches, several matches, or a null
            // list all give null, so an ambiguous CVR/CPR never picks one arbitrarily.
            return (parties?.Count == 1) ? parties[0] : null;
        }

        public static IReadOnlyList<EsdhParty> GetPartiesFromCVRCPR(string cvrcpr, string cvrp, EsdhUserInfo uinf)
        {
            return GetPartiesFromCVRCPR(cvrcpr, cvrp, null, true, false, uinf);
        }
    }
}
