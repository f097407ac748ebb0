/*
 * Looks up parties (organizations and users) in the party registry, and ranks the users a given
 * user chats with. The central GetPartiesFromPartyRegistry builds one dynamic SQL statement: an
 * organization SELECT, optionally UNION ALL'd with a user-per-membership SELECT, wrapped as the
 * derived table Party and filtered, ordered and limited outside it. The thinner overloads and the
 * Like variants only fill in its joins, where-fragments, pre-clause, ordering and extra
 * parameters. The email-and-name helpers parse address strings and hand off to the
 * GetPartyFromEmail family. The batch Like overload combines replacement-chain following, email
 * lookup and fuzzy name search into one candidate list per input party.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;

using PrivaVia.Utility;
using PrivaVia.StringUtility;


using System.Data.SqlClient;
using PrivaVia.Database;
using PrivaVia.Office.Common;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common.SuggestionService;

namespace PrivaVia.Cabinet.Server.Server
{

    public static partial class EsdhPartyHandler
    {
        /// <summary>
        /// Ranks every other user who wrote entries in chats the given user takes part in. Only
        /// chats linked to an F2Dossier row with activeversion=1 count. For each such user, cnt is
        /// the number of distinct shared chats they wrote in and lastEntry is their newest entry
        /// timestamp. The result is not ordered; callers rank on LastUsed and NumberOfTimesUsed.
        /// </summary>
        public static List<PartySuggestionDTO> GetRankedChatParticipants(int docId)
        {
            // OPTION (RECOMPILE) makes SQL Server build a fresh plan per @docId, since one user's
            // chat volume can differ greatly from another's.
            const string query = @"
SELECT docid,cnt,lastEntry
FROM
(
  SELECT 
    ChatEntry.UserDocId docid,  
	  count(DISTINCT ChatParticipants.chatid) cnt, 
	  MAX(TimeStamp) lastEntry
  FROM ChatParticipants 
    JOIN chatentry ON ChatParticipants.ChatId = ChatEntry.chatId 
  WHERE ChatParticipants.ChatId IN
  (
    SELECT ChatId 
	  FROM ChatParticipants 
	  WHERE 
	    UserDocId = @docId 
	    AND exists 
      (
	      SELECT top 1 1 
		    FROM chat 
		    JOIN F2Dossier ON 
          dossierid=nodeid 
          AND activeversion=1 
          AND id=ChatParticipants.chatid
      )
  )
  AND ChatEntry.UserDocId != @docId 
  GROUP BY ChatEntry.UserDocId
)y
OPTION (RECOMPILE)";
            var db = new DBHandler();

            var cmd = db.BuildCommand(query);
            cmd.Parameters.AddWithValue("@docId", docId);
            cmd.Parameters.AddWithValue("@rankingAlgStartDate", Cabinet.Server.Server.SuggestionService.SuggestionServiceAppSettings.RankingAlgorithmStartDate.Value);

            var dataSet = db.SqlQuery(cmd);
            var list = new List<PartySuggestionDTO>();
            var table = dataSet.Tables[0];
            foreach (DataRow row in table.Rows)
            {
                // Rows are kept only when all three columns are non-null and already have the
                // exact CLR type; any other row is dropped silently, so a column that came back as
                // another numeric type would empty the list. DataRow column lookup is
                // case-insensitive, so "docId" finds the query's "docid".
                if (row["docId"] != DBNull.Value && row["docId"] is int && row["lastEntry"] != DBNull.Value && row["lastEntry"] is DateTime && row["cnt"] != DBNull.Value && row["cnt"] is int)
                {
                    var suggestion = new PartySuggestionDTO();
                    suggestion.DocId = (int)row["docId"];
                    suggestion.LastUsed = (DateTime)row["lastEntry"];
                    suggestion.NumberOfTimesUsed = (int)row["cnt"];
                    list.Add(suggestion);
                }
            }
            return list;
        }

        /// <summary>
        /// Used e.g in Organization queries in GetPartiesFromPartyRegistry to not include Organizations in a list with private top level organization who does not belong to the users OU
        /// </summary>
        static string BuildGetDocIdsExcludeOtherUsersPrivateParties()
        {
            // Returns the organization ids the current user may see. The first branch returns
            // organizations under a private top organization, and only where @staffId holds a
            // membership in that top organization with trust code @addressListOwnerTrustCode. The
            // second branch returns every organization whose top organization is not private. Both
            // parameters must be set on any command that embeds this text.
            return @"SELECT partyOrg.organizationId
               FROM organization partyOrg
               JOIN organization TopOrg ON partyOrg.organizationTopOrgId=TopOrg.organizationId
               JOIN organizationType ON TopOrg.organizationType=organizationType.name AND isPrivate=1
               JOIN membership ON TopOrg.organizationId=orgId AND trustCode=@addressListOwnerTrustCode 
               WHERE membership.StaffId = @staffId

               UNION ALL

               SELECT partyOrg.organizationId 
               FROM organization partyOrg
               JOIN organization TopOrg ON partyOrg.organizationTopOrgId=TopOrg.organizationId
               JOIN organizationType ON TopOrg.organizationType=organizationType.name AND isPrivate=0";
        }

        /// <summary>
        /// Forwards with no separate user or organization where-fragments and no OPTION clause.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromPartyRegistry(GetAllPartiesSelectionType selectionType, int? currentAuthorityId,
                                                                  bool activeOnly, int? maxResults, string like, string extraWhere, string preClause,
                                                                  string extraOrganizationJoin, string extraUserJoin, string[] extraColumns,
                                                                  string orderBy, bool searchUsers, Dictionary<string, object> parameters, UserInfo uinf)
        {
            return GetPartiesFromPartyRegistry(selectionType, currentAuthorityId, activeOnly, maxResults, like, extraWhere, null, null, preClause,
                                               extraOrganizationJoin, extraUserJoin, extraColumns,
                                               orderBy, searchUsers, null, parameters, uinf);
        }


        /// <summary>
        /// Any non-empty extraWhere, extraOrganizationWhere, extraUserWhere, joins, preClause,
        /// orderBy and optionString are concatenated into the SQL text as given. Values from
        /// callers must go through the parameters dictionary. The outer filter uses the columns
        /// name, email and authorityId of Party, so both select lists from EsdhPartySQL have to
        /// expose them under those names.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromPartyRegistry(GetAllPartiesSelectionType selectionType, int? currentAuthorityId,
                                                                  bool activeOnly, int? maxResults, string like, string extraWhere, string extraUserWhere, string extraOrganizationWhere, string preClause,
                                                                  string extraOrganizationJoin, string extraUserJoin, string[] extraColumns,
                                                                  string orderBy, bool searchUsers, string optionString, Dictionary<string, object> parameters, UserInfo uinf)
        {
            // Starting from "1=1" lets every later filter be appended uniformly with " and ".
            var sql = "1=1";

            // Any selection other than All compares against @currentAuthorityId, so the id must
            // be present before the SQL is built.
            if (selectionType != GetAllPartiesSelectionType.All && currentAuthorityId == null)
                throw new ArgumentException(_("No value specified for 'currentAuthorityId'"));

            // The InternalToCurrentAuthority filter keeps parties whose authorityId equals the
            // given one. ExternalToCurrentAuthority also keeps parties with no authority at all.
            if (selectionType == GetAllPartiesSelectionType.InternalToCurrentAuthority)
                sql += " and authorityId = @currentAuthorityId";

            if (selectionType == GetAllPartiesSelectionType.ExternalToCurrentAuthority)
                sql += " and (authorityId is null or authorityId <> @currentAuthorityId)";

            if (!string.IsNullOrEmpty(like))
            {
                // The search text becomes a contains-pattern, e.g. "ann" becomes "%ann%", matched
                // against both name and email. The local variable is reused later as the @like
                // value.
                like = string.Format("%{0}%", like);
                sql += " AND (name LIKE @like OR email LIKE @like)";
            }

            if (string.IsNullOrEmpty(orderBy)) orderBy = "name";

            if (!string.IsNullOrEmpty(extraWhere))
                sql += " AND (" + extraWhere + ")";

            var query = "";
            // The pre-clause runs in the same batch ahead of the SELECT, so it can create temp
            // tables that the joins below reference (as #docNameMatches in the Like overload).
            if (!string.IsNullOrEmpty(preClause))
                query += preClause;

            query += "SELECT ";

            // TOP applies to the outer query, so the limit counts organizations and users together
            // after ordering.
            if (maxResults.HasValue)
                query += "TOP " + maxResults.Value +
                                   " ";

            // Organization half: when activeOnly is set it keeps only active organizations. An
            // organization restricted to a unit is shown only to users in that unit, and it must
            // pass the private-top-organization visibility subquery.
            query += @"* 
                       FROM (
                          SELECT " + EsdhPartySQL.SelectOrganization(extraColumns) + @"
                            FROM Organization org 
                             JOIN OrganizationType orgType on org.organizationType=orgType.Name 
                             JOIN organization topOrg         ON org.organizationTopOrgId = topOrg.organizationId
                             JOIN organizationType topOrgType ON topOrg.organizationType = topOrgType.Name
                             LEFT OUTER JOIN OutOfOfficeSettingsForUnit on OutOfOfficeSettingsForUnit.DocId = org.organizationId
                             LEFT OUTER JOIN OutOfOfficeSettings OOOUnit on OOOUnit.Id = OutOfOfficeSettingsForUnit.OutOfOfficeSettingsId
                           " + (string.IsNullOrEmpty(extraOrganizationJoin) ? "" : extraOrganizationJoin) +
                             @"
                           WHERE 1=1" +
                             (activeOnly ? " AND " + ActiveCondition("org") : "") +
                             (string.IsNullOrEmpty(extraOrganizationWhere) ? "" : " AND " + extraOrganizationWhere) + @"
                             AND (org.AccessRestrictedToUnitId is null OR org.AccessRestrictedToUnitId = @CurrentUserOrgId)
                             AND org.organizationId IN ( " + BuildGetDocIdsExcludeOtherUsersPrivateParties() + ")";

            // User half: one row per job membership whose endDate is still in the future and whose
            // trust code is not one of the admin codes. Because of UNION ALL, a user with several
            // such memberships appears several times. When searchUsers is false, only
            // organizations are returned.
            if (searchUsers)
                query += @"
                          UNION ALL
                          SELECT " + EsdhPartySQL.SelectUser(extraColumns) + @"
                            FROM Organization org
                             JOIN OrganizationType orgType on Org.organizationType=orgType.Name
                            JOIN Membership mbr ON mbr.orgId = org.organizationId and endDate>getDate() and trustCode not in " + MembershipEsdhApi.GetAdminTrustCodeString() +
                            @"JOIN TrustCode      ON TrustCode.trustCode = mbr.trustCode AND TrustCode.trustCategory = 'job'
                            JOIN [user]         ON [user].StaffId = mbr.StaffId
                            Left OUTER JOIN OutOfOfficeSettingsForUser on OutOfOfficeSettingsForUser.StaffId = [user].StaffId
							                LEFT OUTER JOIN OutOfOfficeSettings on OutOfOfficeSettings.Id = OutOfOfficeSettingsForUser.OutOfOfficeSettingsId" +
                             (string.IsNullOrEmpty(extraUserJoin) ? "" : extraUserJoin) +
                                @"
                            WHERE 1=1 " +
                                 (activeOnly ? " AND " + ActiveCondition("[user]") : "") +
                                 (string.IsNullOrEmpty(extraUserWhere) ? "" : " AND " + extraUserWhere);
            // The outer WHERE applies the authority, LIKE and extraWhere filters to both halves
            // alike. The optional OPTION clause is appended after ORDER BY.
            query += @"
                             ) AS Party 
                      WHERE " + sql + @"
                      ORDER BY " + orderBy +
                      (string.IsNullOrEmpty(optionString) ? "" : " OPTION (" + optionString + ")");
            var dBHandler = new DBHandler();
            SqlCommand cmd = dBHandler.BuildCommand(query);
            cmd = dBHandler.BuildCommand(query);
            // @currentAuthorityId is added only for the two selection types whose SQL refers to
            // it. The earlier argument check guarantees .Value is present here.
            if (selectionType == GetAllPartiesSelectionType.InternalToCurrentAuthority ||
                selectionType == GetAllPartiesSelectionType.ExternalToCurrentAuthority)
                cmd.Parameters.AddWithValue("@currentAuthorityId", currentAuthorityId.Value);
            // These three parameters are always referenced by the organization half, so uinf must
            // be non-null with StaffId and OrganizationId set.
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);
            cmd.Parameters.AddWithValue("@CurrentUserOrgId", uinf.OrganizationId);

            // Added under the same condition that put "@like" into the SQL, so the parameter
            // exists exactly when it is referenced.
            if (!string.IsNullOrEmpty(like))
                cmd.Parameters.AddWithValue("@like", like);
            if (parameters != null)
            {
                // Caller parameters are added after the built-in ones. String values get a fixed
                // NVarChar(4000) type instead of one sized by AddWithValue from each value's
                // length. Non-string values get their SQL type inferred by AddWithValue.
                foreach (var p in parameters)
                    if (p.Value is string)
                        cmd.Parameters.Add(p.Key, SqlDbType.NVarChar, 4000).Value = p.Value; //sqlserver query optimizer seems to be much more effecient when defining nvarchar(4000) instead of nvarchar(220 - length) .. since param 
                    else
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
            }

            var dataSet = dBHandler.SqlQuery(cmd);
            var table = dataSet.Tables[0];
            // Only the first result table is read; ReadParties turns its rows into EsdhParty
            // objects.
            return ReadParties(table);
        }

        /// <summary>
        /// Convenience overload with no pre-clause, no extra joins, no extra columns and the
        /// default "name" ordering.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromPartyRegistry(GetAllPartiesSelectionType selectionType, int? currentAuthorityId,
                                                                  bool activeOnly, int? maxResults, string like, string extraWhere,
                                                                  bool searchUsers, Dictionary<string, object> parameters, UserInfo uinf)
        {
            return GetPartiesFromPartyRegistry(selectionType, currentAuthorityId, activeOnly, maxResults, like, extraWhere, null,
                                               null, null, new string[] { },
                                               null, searchUsers, parameters, uinf);
        }

        public static List<EsdhParty> GetPartiesFromPartyRegistryLike(GetAllPartiesSelectionType selectionType, int? currentAuthorityId, bool activeOnly, int? maxResults, string likeName, string likeEmail, string extraWhere, bool strongMatch, bool matchOnlyOnEMail, EsdhUserInfo uinf)
        {
            // Forwards with createIfNotExist set to true, which only matters on the email-only
            // path.
            return GetPartiesFromPartyRegistryLike(selectionType, currentAuthorityId, activeOnly, maxResults, likeName, likeEmail, extraWhere, strongMatch, matchOnlyOnEMail, true, uinf);
        }

        /// <summary>
        /// Chooses between two search strategies. Strong matching uses SQL Server full-text
        /// CONTAINSTABLE ranking on doc titles. Otherwise it uses SOUNDEX-based DIFFERENCE
        /// matching, or a plain email lookup when matchOnlyOnEMail is set. The caller's extraWhere
        /// survives only on the strong path; the else branch replaces it.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromPartyRegistryLike(GetAllPartiesSelectionType selectionType, int? currentAuthorityId, bool activeOnly, int? maxResults, string likeName, string likeEmail, string extraWhere, bool strongMatch, bool matchOnlyOnEMail, bool createIfNotExist, EsdhUserInfo uinf)
        {
            string preClause = null;
            string extraUserJoin = null;
            string extraOrganizationJoin = null;
            string extraOrganizationWhere = null;
            var extraColumns = new string[] { };
            string orderBy = null;
            // RECOMPILE is sent with every query from this method, because the shape of the
            // filters changes from call to call.
            string optionString = "RECOMPILE";
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            if (strongMatch && !matchOnlyOnEMail)
            {
                // The rank column from #docNameMatches is carried as an extra column so the final
                // ORDER BY "rank DESC" can sort both halves. Both halves inner-join the temp
                // table, so only full-text hits on doc titles survive.
                extraColumns = new[] { "rank" };
                extraUserJoin = " join #docNameMatches  x on x.docid= UserId \n";
                extraOrganizationJoin = " join #docNameMatches x on x.docid= org.organizationId \n";
                extraOrganizationWhere = "org.organizationId in (select docId from #docNameMatches) \n";
                //Hent ut alle dokumneter som matcher = alle de som kunne ha likheter ved _
                preClause = @" CREATE TABLE #docNameMatches (docid INT primary key, rank int)
                       insert into #docNameMatches 
                       select [key], rank from containstable(doc, docTitle, @name);
                     ";

                string[] searchWords = new string[0];

                if (likeName != null && likeName.Equals(likeEmail) && likeName.Contains("@"))
                {
                    string emailNormalized = "";
                    if (StringUtility.Utility.IsValidEMail(likeEmail, ref emailNormalized, false))
                    {
                        likeName = likeName.Split('@')[0];
                        searchWords = likeName.Split('.');
                    }
                    else
                    {
                        likeName = likeName.Replace(".", " ").Replace("@", " ");
                        searchWords = likeName.Split(' ');
                    }
                }
                else if (likeName != null)
                    searchWords = likeName.Split(' ');

                string searchStr = "";
                for (int idx = 0; idx < searchWords.Length; idx++)
                    searchWords[idx] = new SearchExpression(searchWords[idx]).SearchString;
                searchWords = searchWords.Where(w => !string.IsNullOrEmpty(w)).ToArray();
                if (searchWords.Length > 1)
                {
                    // Several words are combined as the first word AND any of the rest. For words
                    // a, b and c this gives "a and (b or c)".
                    searchStr = searchWords[0] + " and (";
                    for (var i = 1; i < searchWords.Length; i++)
                    {
                        if (i > 1)
                            searchStr += " or ";
                        searchStr += searchWords[i];
                    }
                    searchStr += ")";
                    sqlParameters["@name"] = searchStr;
                }
                else
                {
                    // With one word or none, the whole (possibly rewritten) likeName is converted
                    // instead. A quoted empty term is used when that comes back empty, so @name is
                    // always supplied to CONTAINSTABLE.
                    likeName = new SearchExpression(likeName).SearchString;
                    if (string.IsNullOrEmpty(likeName))
                        sqlParameters["@name"] = "\"\"";
                    else
                        sqlParameters["@name"] = likeName;
                }
                //Sorter på rank til slutt.
                orderBy = "rank DESC";
            }
            else
            {
                extraWhere = "";

                if (matchOnlyOnEMail)
                {
                    // The email-only path returns directly, through the list-returning
                    // GetPartyFromEmail overload with all set to true. The SQL built here is
                    // skipped.
                    return GetPartyFromEmail(likeEmail, null, activeOnly, createIfNotExist, true, false, uinf);
                }
                else
                {
                    if (likeName != null)
                    {
                        // DIFFERENCE returns 0 to 4, where 4 means identical SOUNDEX codes, so
                        // only the closest-sounding names pass. Results are ordered by that score.
                        extraWhere = "DIFFERENCE(name, @like) = 4";
                        orderBy = "DIFFERENCE(name, @like) DESC";
                    }

                    if (!string.IsNullOrEmpty(likeEmail))
                    {
                        // Email matching compares the stored email with @email, and when the input
                        // holds "@" also compares the name with it. These conditions are OR-ed
                        // with the name condition. If likeName is null and likeEmail is empty,
                        // extraWhere stays empty and no similarity filter is applied.
                        extraWhere += (extraWhere.Length > 0 ? " or " : "") + "DIFFERENCE(email, @email) = 4";
                        if (likeEmail.Contains("@"))
                            extraWhere += " or DIFFERENCE(name, @email) = 4";
                    }

                    sqlParameters["@like"] = likeName;
                    if (!string.IsNullOrEmpty(likeEmail))
                    {
                        if (likeEmail.Contains("@"))
                            sqlParameters["@email"] = likeEmail.Split('@')[0];
                        else
                            sqlParameters["@email"] = likeEmail;
                    }
                }
            }

            // like is passed as null so the generic LIKE filter is not added; matching here relies
            // only on the fragments and parameters built above. Users are always searched.
            List<EsdhParty> results = EsdhPartyHandler.GetPartiesFromPartyRegistry(selectionType, currentAuthorityId, activeOnly, maxResults, null, extraWhere, null, extraOrganizationWhere, preClause, extraOrganizationJoin, extraUserJoin, extraColumns,
                                                                                   orderBy, true, optionString, sqlParameters, uinf);

            return results;
        }

        /// <summary>
        /// Returns one list per input party. Element 0 is the resolved party, or null when none
        /// could be settled on. The candidate matches from the fuzzy or full-text search follow it.
        /// </summary>
        public static List<List<EsdhParty>> GetPartiesFromPartyRegistryLike(GetAllPartiesSelectionType selectionType, int? currentAuthorityId, bool activeOnly, int? maxResults, List<EsdhParty> parties, bool strongMatch, PartyPropertyMatchCriteria matchCriteria, EsdhUserInfo uinf)
        {
            List<List<EsdhParty>> results = new List<List<EsdhParty>>();
            EsdhParty party;
            List<EsdhParty> matches;
            List<EsdhParty> emailMatches;

            foreach (EsdhParty eParty in parties)
            {
                party = null;

                // A party already known to be replaced is followed through its replacement chain,
                // re-reading each step without the active-only filter. Following stops at an
                // active party, at a missing one, or after at most ten further hops, so a
                // replacement cycle cannot loop forever.
                if (eParty.DocId != null && eParty.DocReplacedByDocId.HasValue)
                {
                    int safety = 10;
                    party = EsdhPartyHandler.GetPartyFromPartyRegistry(eParty.DocReplacedByDocId.Value, null, uinf, false, false, false, false);
                    while (safety-- > 0 && party != null && party.DocId.HasValue && !party.PartyActive && party.DocReplacedByDocId.HasValue)
                        party = EsdhPartyHandler.GetPartyFromPartyRegistry(party.DocReplacedByDocId.Value, null, uinf, false, false, false, false);
                }


                emailMatches = null;
                // If no active party came from the replacement chain, the input's email is tried.
                // A single email hit is taken. With several hits, one is taken only when exactly
                // one of them has a DocId and is active.
                if (party == null || (party != null && !party.PartyActive))
                {
                    int safety = 10;
                    if (!string.IsNullOrEmpty(eParty.EMail))
                        emailMatches = GetPartiesFromEmail(eParty.EMail, eParty.Name != null ? eParty.Name : eParty.EMail, false, false, uinf);

                    if (emailMatches != null && emailMatches.Count > 0)
                    {
                        if (emailMatches.Count > 1)
                        {
                            var actives = emailMatches.FindAll(delegate (EsdhParty p) { return p.DocId.HasValue && p.PartyActive; });
                            if (actives.Count == 1) party = actives[0];
                        }
                        else
                            party = emailMatches[0];
                    }

                    // The email-based choice is then followed through its own replacement chain,
                    // again capped at ten hops. It is discarded if it ends on a stored but
                    // inactive party.
                    while (safety-- > 0 && party != null && party.DocId.HasValue && party.DocReplacedByDocId.HasValue)
                        party = EsdhPartyHandler.GetPartyFromPartyRegistry(party.DocReplacedByDocId.Value, null, uinf, false, false, false, false);

                    if (party != null && party.DocId.HasValue && !party.PartyActive)
                        party = null;
                }


                matches = null;

                List<EsdhParty> result = new List<EsdhParty>();
                if (emailMatches != null)
                {
                    // Only active email hits are offered as candidates, and at most the first ten
                    // of them.
                    emailMatches = emailMatches.FindAll(delegate (EsdhParty i) { return i.PartyActive; });
                    if (emailMatches.Count > 10)
                        emailMatches = emailMatches.GetRange(0, 10);
                }

                bool matchOnlyOnEMail = matchCriteria == PartyPropertyMatchCriteria.OnlyOnEMail;

                // With several email candidates the choice is considered ambiguous, so party is
                // cleared. Each email candidate missing from the fuzzy results is inserted at the
                // front. Because each goes to index 0, they end up in reverse order ahead of the
                // fuzzy matches.
                if (emailMatches != null && emailMatches.Count > 1)
                {
                    party = null;
                    matches = emailMatches;
                    matches = GetPartiesFromPartyRegistryLike(selectionType, currentAuthorityId, activeOnly, maxResults, eParty.Name, eParty.EMail, null, strongMatch, matchOnlyOnEMail, uinf);
                    foreach (EsdhParty pe in emailMatches)
                        if (pe != null && !matches.Exists(p1 => p1.DocId == pe.DocId))
                            matches.Insert(0, pe);
                }
                else
                    matches = GetPartiesFromPartyRegistryLike(selectionType, currentAuthorityId, activeOnly, maxResults, eParty.Name, eParty.EMail, null, strongMatch, matchOnlyOnEMail, uinf);


                // party is added even when null, so element 0 of every inner list is always the
                // resolved-party slot.
                result.Add(party);
                if (matches != null)
                    result.AddRange(matches);

                results.Add(result);
            }


            return results;
        }

        /// <summary>
        /// A single doc id can yield several parties, for example one per user membership. Without
        /// membershipId the first one returned wins. With membershipId, the matching one is used.
        /// If none matches and acceptDefaultMembershipIfNoExplicitFound is set, it falls back to
        /// the user's default membership and then to the first party. Returns null when nothing is
        /// found.
        /// </summary>
        public static EsdhParty GetPartyFromPartyRegistry(int docId, int? membershipId, EsdhUserInfo uinf, bool onlyIfActive = true, bool skipAccessCheck = false, bool includeDeactivatedMemberships = false, bool acceptDefaultMembershipIfNoExplicitFound = false)
        {
            var docIds = new List<int>();
            docIds.Add(docId);

            List<EsdhParty> parties = GetPartiesFromRegistry(docIds, uinf, onlyIfActive, EsdhPartySearchArguments.UserMembershipSelectionType.All, null, skipAccessCheck, includeDeactivatedMemberships);
            var allParties = parties.ToList();
            if (membershipId != null && parties.Any())
            {
                allParties = parties.Where(p => p.MembershipId == membershipId.Value).ToList();
                if (!allParties.Any() && acceptDefaultMembershipIfNoExplicitFound)
                {
                    int staffId = UserHandler.GetStaffId(docId);
                    var defaultJobeRoleMembershipId = F2.F2UserSettingsHandler.GetDefaultMembershipIdForUser(staffId);
                    if (defaultJobeRoleMembershipId != null) 
                        allParties = parties.Where(p => p.MembershipId == defaultJobeRoleMembershipId.Value).ToList();
                    if (!allParties.Any()) 
                        allParties.Add(parties.First());
                }
            }

            return allParties.Count > 0 ? allParties[0] : null;
        }

        /// <summary>
        /// Wraps the general Search with arguments for a lookup by explicit doc ids. onlyIfActive
        /// picks the active filter, and limitToAuthority restricts results to that organization's
        /// subtree.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromRegistry(List<int> docIds, EsdhUserInfo uinf, bool onlyIfActive = true, EsdhPartySearchArguments.UserMembershipSelectionType membershipSelectionMode = EsdhPartySearchArguments.UserMembershipSelectionType.All, int? limitToAuthority = null, bool skipAccessCheck = false, bool includeDeactivatedMemberships = false)
        {
            var partySearchArgument = new EsdhPartySearchArguments
            {
                ActiveFilter = onlyIfActive ? EsdhPartySearchArguments.ActiveFilterType.Active : EsdhPartySearchArguments.ActiveFilterType.All,
                MembershipSelection = membershipSelectionMode,
                PartyDocIds = docIds,
                ResultTypes = EsdhPartySearchArguments.ResultObjectType.All,
                ReturnOnlySecurityGroupsUserAreMemberOff = false,
                SubTreeReferenceOrgId = limitToAuthority
            };

            return EsdhPartyHandler.Search(partySearchArgument, null, null, uinf, skipAccessCheck, includeDeactivatedMemberships);
        }

        /// <summary>
        /// Attempt to find a party based on a email and display name. Using PrivaVia Party Syntax. Fex, either "Jane Doe <jane@doe.example>" or "jane@doe.example"
        /// </summary>
        public static List<EsdhParty> GetPartiesFromEmailsAndName(string emailsAndNames, EsdhUserInfo uinf)
        {           
            // The input is split on commas, semicolons, newlines and tabs, and empty pieces are
            // dropped. Each piece that fails to parse or resolve, including by throwing, is
            // skipped, so the result holds only the entries that resolved.
            var values = emailsAndNames.Split(new[] { ",", ";", "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);
            List<EsdhParty> parties = new List<EsdhParty>();
            foreach (var val in values)
            { 
                try
                {
                    var party = EsdhPartyHandler.GetPartyFromEmailAndName(val, uinf);
                    if (party != null)
                        parties.Add(party);
                }
                catch{}
            }
            return parties;
        }

        public static EsdhParty GetPartyFromEmailAndName(string email, EsdhUserInfo uinf)
        {
            return GetPartyFromEmailAndName(email, null, uinf);
        }


        public static EsdhParty GetPartyFromEmailAndName(string email, int? organizationNo, EsdhUserInfo uinf)
        {
            // MailAddress accepts both "Display Name <address>" and a bare address, and throws
            // FormatException on malformed input; that exception reaches callers of this overload.
            // DisplayName is empty rather than null when no name is given, so the Trim below is
            // safe to call.
            var mailAdress = new System.Net.Mail.MailAddress(email);
            if (!PrivaVia.StringUtility.Utility.IsValidEMail(mailAdress.Address))
                return null;

            // Forwards the trimmed address and display name together with the organization number
            // to the overload that takes an organization number.
            return GetPartyFromEmail(mailAdress.Address.Trim(), mailAdress.DisplayName.Trim(), organizationNo, true, true, false, uinf);
        }

        public static EsdhParty GetPartyFromEmail(string email, EsdhUserInfo uinf)
        {
            return GetPartyFromEmail(email, null, uinf);
        }

        public static EsdhParty GetPartyFromEmail(string email, int? organizationNo, EsdhUserInfo uinf)
        {
            // No display name is known here, so null is passed as the name.
            return GetPartyFromEmail(email, null, organizationNo, true, false, false, uinf);
        }

        public static EsdhParty GetPartyFromEmail(string email, string name, int? organizationNo, EsdhUserInfo uinf)
        {
            return GetPartyFromEmail(email, name, organizationNo, true, false, false, uinf);
        }

        public static List<EsdhParty> GetPartyFromEmail(string email, string name, bool onlyActive, bool objectIfNotInDb, bool all, bool matchCurrentUser, EsdhUserInfo uinf)
        {
            // Forwards to the overload that also takes an organization number, with none given.
            return GetPartyFromEmail(email, name, null, onlyActive, objectIfNotInDb, all, matchCurrentUser, uinf);
        }
    }
}
