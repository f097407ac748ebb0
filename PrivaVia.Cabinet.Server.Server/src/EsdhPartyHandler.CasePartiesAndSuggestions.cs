/*
 * Manages the parties attached to dossier and case nodes. It copies a node's parties to another
 * dossier and remaps their match links, checks whether a dossier has internal parties, and finds
 * or repoints parties whose external organization is inactive but has one active twin with the
 * same email. It also sets case roles and meeting parties through shared helpers, adds and removes
 * observers, and builds party suggestions from past dossiers. Most queries are run through a new
 * DBHandler and read only the first result table. Changes to parties are followed by AccessHandler
 * refreshes, which run either here or in the caller, depending on the action argument.
 */
#nullable enable annotations

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.SuggestionService;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;

namespace PrivaVia.Cabinet.Server.Server
{
    public static partial class EsdhPartyHandler
    {
        public static CopyDossierNodePartiesResult CopyDossierNodeParties(long sourceDossierNodeId, F2Dossier destinationDossier, bool CreateDossierLocations, EsdhUserInfo uinf, HashSet<PartyType> onlyTheseTypes = null, bool removeAccessRestrictedParties = true, bool excludeFromDistributionList = false)
        {
            var result = new CopyDossierNodePartiesResult();

            // The returned parties are ordered so that matching parties will be after the matched party.
            var matchedPartyLookup = new Dictionary<long, long>();
            
            // OrderBy on a nullable key puts parties with no MatchesNodeParty first, so unmatched
            // parties are created before the parties that point at them. The party objects
            // returned by GetRelatedParties are changed in place and then saved.
            foreach (var party in GetRelatedParties(sourceDossierNodeId, uinf, excludeFromDistributionList).OrderBy(p => p.MatchesNodeParty))
            {
                // The type filter only rejects parties that have a type; a party with a null Type
                // passes even when onlyTheseTypes is given.
                if (onlyTheseTypes != null && party.Type.HasValue && !onlyTheseTypes.Contains(party.Type.Value)) continue;

                // A party restricted to a unit is copied only when that unit is the user's own
                // organization; unrestricted parties always pass.
                if (removeAccessRestrictedParties && party.AccessRestrictedToUnitId != null && party.AccessRestrictedToUnitId != uinf.OrganizationId) continue;
               
                party.NodeId = destinationDossier.NodeId;

                // The source id is captured before CreateNodeParty, because party.Id is read again
                // afterwards as the id of the new copy, and the lookup needs both.
                long? sourceNodePartyId = party.Id;
                // If the matched party has already been copied, the link is moved to its copy;
                // otherwise the original source id is kept. Example: source 10 copied as 55, then
                // a party matching 10 is saved matching 55.
                if (party.MatchesNodeParty.HasValue && matchedPartyLookup.ContainsKey(party.MatchesNodeParty.Value))
                    party.MatchesNodeParty = matchedPartyLookup[party.MatchesNodeParty.Value];

                // Access is not refreshed per party; one UpdateDossierNodeAccess call after the
                // loop covers every created party.
                CreateNodeParty(destinationDossier, party, uinf, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CreateDossierLocations);

                if (party.Type == PartyType.EksternErstatningsmodtager)
                    result.HasReceivers = true;

                // Parties that have no id before or after creation are left out of the lookup, so
                // later matches to them keep their source id.
                if (sourceNodePartyId.HasValue && party.Id.HasValue)
                    matchedPartyLookup[sourceNodePartyId.Value] = party.Id.Value;
            }

            // This runs even when every party was filtered out and nothing was copied.
            AccessHandler.UpdateDossierNodeAccess(destinationDossier.NodeId);

            return result;
        }

        public static bool HasInternalPartiesOtherThanCreator(long dossierNodeId)
        {
            // The creator is excluded by comparing CreatedBy with the party's DocId. An
            // organization party is judged by its own organization type, and a person party by the
            // type of the organization behind its membership. A missing isExternal counts as
            // external, so it never makes a party internal. Only active parties with read access
            // count, and top 1 means the result has zero or one row.
            string SQL = @"select top 1 1
                        from EsdhDossierBase 
                        join nodeParty on EsdhDossierBase.nodeid = nodeParty.NodeId and EsdhDossierBase.CreatedBy != nodeParty.DocId
                        left outer join Membership mbr ON mbr.id = nodeParty.membershipId
                        left outer join organization org ON org.organizationId = nodeParty.docId
                        left outer join organizationType ON org.organizationType = organizationType.name
                             outer apply (select * from GetOrganizationTypeForOrganization( mbr.orgId))  memberorganizationType
                     where
                        nodeParty.Active = 1 and EsdhDossierBase.NodeId = @dossierNodeId and nodeParty.ReadAccessToNode = 1 and
                        ((nodeParty.isOrganization = 1 and isnull(organizationType.isExternal, 1) = 0) or
                         (nodeParty.isOrganization = 0 and isnull(MemberOrganizationType.isExternal, 1) = 0))";

            DBHandler dbh = new DBHandler();
            var cmd = dbh.BuildCommand(SQL);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            DataSet ds = dbh.SqlQuery(cmd);
            DataTable tbl = ds.Tables[0];
            return tbl.Rows.Count > 0;
        }

        public static bool HasInternalPartiesOtherThanCurrentUser(long dossierNodeId, UserInfo uinf)
        {
            // The current user and parties without read access are filtered out in SQL; the
            // internal-to-authority test is then done in C# on each remaining party.
            string sqlFilter = @"nodeParty.docId != @currentUserDocId and nodeParty.readAccessToNode = 1";
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            sqlParameters["@currentUserDocId"] = UserHandler.GetUserId(uinf);


            var nodeParties = GetNodeParties(dossierNodeId, false, sqlFilter, sqlParameters, uinf);
            foreach (var party in nodeParties)
            {
                // Returns on the first internal party found; an empty list gives false.
                if (party.IsInternalToAuthority(uinf.AuthorityId)) return true;
            }
            return false;
        }


        // Returns parties whose organization is inactive, but there exist an active version of the organization with another id
        public static List<EsdhParty> HasInActiveNodePartiesWithCorrespondingActiveParties(EsdhUserInfo uinf)
        {
            // GetNodePartySQL supplies the select part; the where clause keeps parties whose DocId
            // is an inactive, external, non-private organization with a non-blank email. It also
            // requires an active external, non-private organization with that same email, and no
            // second active organization may share that email. With two active candidates the
            // party is left out.
            string SQL = GetNodePartySQL(dynamicPhoneNumbers:true);
            SQL = SQL + @" where
nodeparty.docid in 
(select organizationid from 
	organization partyOrg
	join organizationType ON partyOrg.organizationType = organizationType.name
	where (isnull(organizationType.isExternal, 0) = 1) and (isnull(organizationType.isPrivate, 0) = 0) and docActive=0
	 and (partyOrg.OrganizationEmail is not null and partyOrg.OrganizationEmail != ' ')
and exists 
(select 1 from organization activeOrg 
          join organizationType ON activeOrg.organizationType = organizationType.name
          where activeOrg.OrganizationEmail=partyOrg.OrganizationEmail and
               (isnull(organizationType.isExternal, 0) = 1) and (isnull(organizationType.isPrivate, 0) = 0) and docActive=1
           and not exists ( select organizationid from organization dubOrg
	                          where (isnull(organizationType.isExternal, 0) = 1) 
                                and (isnull(organizationType.isPrivate, 0) = 0)
                                and docActive=1
                                and activeOrg.OrganizationEmail=dubOrg.OrganizationEmail
								and dubOrg.organizationId != activeOrg.organizationId)
))
";

            DBHandler dbh = new DBHandler();
            var cmd = dbh.BuildCommand(SQL);
            // Both parameters are set for the SQL that GetNodePartySQL returns; the where clause
            // added here uses neither.
            cmd.Parameters.AddWithValue("@userStaffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@addressListOwnerTrustCode",TrustCodes.ADDRESSELISTOWNER);
            DataSet ds = dbh.SqlQuery(cmd);
            DataTable tbl = ds.Tables[0];
            // When nothing matches, the method returns null rather than an empty list, so callers
            // must check for null.
            if (tbl.Rows.Count > 0) return ReadParties(tbl);
            return null;
        }


        // Updates parties whose organization is inactive, but there exist an active version of the organization with another id
        public static int UpdateInActiveNodePartiesWithCorrespondingActiveParties(EsdhUserInfo uinf)
        {
            // The privilege is checked before any SQL runs; users without
            // CanReplaceExternalParties get AccessDeniedException and nothing is changed.
            var hasPrivilege = new RolePrivilegeHandler(uinf).HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CanReplaceExternalParties);
            if (!hasPrivilege)
                throw new AccessDeniedException();

            // Two updates run in one batch, and their order matters. The first copies DocId into
            // BackupDocId while the rows still point at the inactive organization. The second
            // moves DocId to the single active organization with the same email. Swapping them
            // would back up the new id, and after the second update the rows no longer match the
            // first one's condition. The organization types here come from
            // GetOrganizationTypeForOrganization on the top organization.
            string SQL = @"update nodeparty 
set BackupDocId = docid
where
docid in 
(select organizationid from 
	organization partyOrg
	cross apply (select * from GetOrganizationTypeForOrganization(partyOrg.organizationTopOrgId))  organizationType 
	where isPrivate=0 and isExternal=1 and docActive=0
	 and (partyOrg.OrganizationEmail is not null and partyOrg.OrganizationEmail != ' ')
and exists 
(select 1 from organization activeOrg 
          cross apply (select * from GetOrganizationTypeForOrganization(activeOrg.organizationTopOrgId))  organizationType
          where activeOrg.OrganizationEmail=partyOrg.OrganizationEmail and
               isExternal = 1 and isPrivate = 0 and docActive=1
           and not exists ( select organizationid from organization dupOrg
                              cross apply (select * from GetOrganizationTypeForOrganization(dupOrg.organizationTopOrgId)) organizationType 
	                          where isExternal = 1 
                                and isPrivate = 0
                                and docActive=1
                                and activeOrg.OrganizationEmail=dupOrg.OrganizationEmail
								and dupOrg.organizationId != activeOrg.organizationId)
))


-- Flyt part peger til aktiv part.
update nodeparty 
set docid = 
(select activeOrg.organizationId 
   from organization partyOrg
   cross apply (select * from GetOrganizationTypeForOrganization(partyOrg.organizationTopOrgId)) organizationType 
   join organization activeOrg on activeOrg.OrganizationEmail=partyOrg.OrganizationEmail
							  and isExternal = 1
                              and isPrivate = 0
                              and activeOrg.docActive=1
           and not exists ( select organizationid from organization dupOrg
                              cross apply (select * from GetOrganizationTypeForOrganization(dupOrg.organizationTopOrgId)) organizationType 
	                          where isExternal = 1 
                                and isPrivate = 0
                                and docActive=1
                                and activeOrg.OrganizationEmail=dupOrg.OrganizationEmail
								and dupOrg.organizationId != activeOrg.organizationId)
   where partyOrg.organizationId=nodeParty.docId)
where
docid in 
(select organizationid from 
	organization partyOrg
    join organizationType on partyOrg.organizationType = organizationType.name
	where isExternal = 1 and isPrivate = 0 and docActive=0
	 and (partyOrg.OrganizationEmail is not null and partyOrg.OrganizationEmail != ' ')
and exists 
(select 1 from organization activeOrg 
           cross apply (select * from GetOrganizationTypeForOrganization(activeOrg.organizationTopOrgId)) organizationType 
           where activeOrg.OrganizationEmail=partyOrg.OrganizationEmail and
               isExternal = 1 and isPrivate = 0 and docActive=1
           and not exists ( select organizationid from organization dupOrg
                              cross apply (select * from GetOrganizationTypeForOrganization(dupOrg.organizationTopOrgId)) organizationType 
	                          where isExternal = 1 
                                and isPrivate = 0
                                and docActive=1
                                and activeOrg.OrganizationEmail=dupOrg.OrganizationEmail
								and dupOrg.organizationId != activeOrg.organizationId)
))
";

            DBHandler dbh = new DBHandler();
            var cmd = dbh.BuildCommand(SQL);
            // ExecuteNonQuery returns the rows affected by both statements together.
            int res = dbh.ExecuteNonQuery(cmd);
            // A party changed by both updates is counted twice, so the sum is halved. Example: 3
            // parties give 3 + 3 = 6 affected rows, and 3 is returned.
            return res / 2;
        }

        

        public static EsdhParty GetMatchingNodeParty(long nodePartyId, EsdhUserInfo uinf)
        {
            // Finds the party whose MatchesNodeParty points at the given party, which is the
            // reverse of the link remapped in CopyDossierNodeParties.
            var SQL = GetNodePartySQL(dynamicPhoneNumbers: true) + @"
        where nodeParty.MatchesNodeParty = @nodePartyId";

            DBHandler dbh = new DBHandler();
            var cmd = dbh.BuildCommand(SQL);

            cmd.Parameters.AddWithValue("@nodePartyId", nodePartyId);
            cmd.Parameters.AddWithValue("@userStaffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);

            DataSet ds = dbh.SqlQuery(cmd);
            DataTable tbl = ds.Tables[0];
            var parties = ReadParties(tbl);
            // Gives null when no party matches; if several match, the first row in query order
            // wins.
            return parties.FirstOrDefault();
        }

        public static void AddDossierToCreatorInbox(long dossierNodeId, EsdhUserInfo uinf)
        {
            // The dossier read, the creator lookup and the location creation all run inside the
            // impersonation scope set up for uinf.
            Server.CurrentUser.Session.Impersonate(uinf, impUinf =>
            {
                var dossier = new F2DossierHandler().Read(dossierNodeId, false);
                var creator = GetCreator(dossierNodeId, uinf);
                CreateDossierLocationFromNodeParty(creator, dossier, uinf);
            });
        }

        public static EsdhParty SetResponsibleCaseWorkerForCase(long nodeId, EsdhParty party, EsdhUserInfo userInfo, out Boolean partyChanged, bool updateCase = true)
        {
            // SetCasePartyHelper receives the getter for the current holder of the role and the
            // party type. partyChanged reports whether the role holder was changed.
            return SetCasePartyHelper(nodeId, party, GetResponsible, PartyType.CaseWorker, userInfo, out partyChanged, updateCase);
        }

        public static EsdhParty SetResponsibleUnitForCase(long nodeId, EsdhParty party, EsdhUserInfo userInfo, out Boolean partyChanged, bool updateCase = true)
        {
            return SetCasePartyHelper(nodeId, party, GetResponsibleUnit, PartyType.ResponsibleUnit, userInfo, out partyChanged, updateCase);
        }
        
        public static bool SetSupplementaryCaseWorkersForCase(long caseNodeId, List<EsdhParty> supplementaryCaseWorkers, EsdhUserInfo userInfo, bool updateCase = true)
        {
            // The set-list helpers share one pattern: SetPartiesForCase gets the list to store, a
            // getter for the current parties of that type, and the type itself, and returns its
            // own success flag.
            return SetPartiesForCase(caseNodeId, supplementaryCaseWorkers, GetAdditionalCaseWorkers, PartyType.AdditionalCaseWorker, userInfo, updateCase: updateCase);
        }

        public static bool SetSupplementaryUnitsForCase(long caseNodeId, List<EsdhParty> supplementaryUnits, EsdhUserInfo userInfo, bool updateCase = true)
        {
            return SetPartiesForCase(caseNodeId, supplementaryUnits, GetAdditionalUnits, PartyType.AdditionalUnit, userInfo, updateCase: updateCase);
        }

        #region Involved Parties
        public static bool SetInvolvedPartiesForCase(long caseNodeId, List<EsdhParty> involvedParties, EsdhUserInfo userInfo, bool updateCase = true)
        {
            return SetPartiesForCase(caseNodeId, involvedParties, GetInvolvedParties, PartyType.InvolvedParty, userInfo, updateCase: updateCase);
        }

        public static bool SetMeetingParticipantsForCase(long caseNodeId, List<EsdhParty> involvedParties, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo)
        {
            // Access for the case's dossiers is refreshed only when the set reports success and
            // the caller asked for UpdateDossierNodeAccess; any other action leaves the refresh to
            // the caller.
            bool result = SetPartiesForCase(caseNodeId, involvedParties, GetMeetingParticipantsForCase, PartyType.MeetingParticipant, userInfo);
            if (result && updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccessForAllDossiersOnCase(caseNodeId);
            return result;
        }

        public static List<EsdhParty> GetMeetingParticipantsForCase(long nodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(nodeId, PartyType.MeetingParticipant, userInfo);
        }
        #endregion

        #region MeetingAbsentees
        public static bool SetMeetingAbsenteesForCase(long caseNodeId, List<EsdhParty> involvedParties, EsdhUserInfo userInfo)
        {
            // Unlike participants and stakeholders, absentees are set without any access refresh
            // here.
            return SetPartiesForCase(caseNodeId, involvedParties, GetMeetingAbsenteesForCase, PartyType.MeetingAbsentee, userInfo);
        }

        public static List<EsdhParty> GetMeetingAbsenteesForCase(long nodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(nodeId, PartyType.MeetingAbsentee, userInfo);
        }
        #endregion

        /// <summary>
        /// Reads the four meeting party types in one call, so participants, stakeholders, external
        /// stakeholders and absentees come back together.
        /// </summary>
        public static List<EsdhParty> GetAllMeetingAttendeesForCase(long nodeId, UserInfo userInfo) => GetNodePartiesHelper(nodeId, new HashSet<PartyType> {
            PartyType.MeetingParticipant, PartyType.MeetingStakeholder, PartyType.MeetingExternalStakeholder, PartyType.MeetingAbsentee}, userInfo, false);

        #region MeetingStakeholders
        public static bool SetMeetingStakeholdersForCase(long caseNodeId, List<EsdhParty> involvedParties, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo)
        {
            bool result = SetPartiesForCase(caseNodeId, involvedParties, GetMeetingStakeholdersForCase, PartyType.MeetingStakeholder, userInfo);
            if (result && updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccessForAllDossiersOnCase(caseNodeId);
            return result;
        }

        public static List<EsdhParty> GetMeetingStakeholdersForCase(long nodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(nodeId, PartyType.MeetingStakeholder, userInfo);
        }

        #endregion

        #region MeetingExternalStakeholders
        public static List<EsdhParty> GetMeetingExternalStakeholdersForCase(long nodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(nodeId, PartyType.MeetingExternalStakeholder, userInfo);
        }
        #endregion

        public static EsdhParty SetDossierObserver(F2Dossier dossier, EsdhParty party, EsdhUserInfo userInfo)
        {
            // party.DocId must have a value; .Value on a null DocId throws
            // InvalidOperationException.
            var existingParty = GetObserverPartyWithId(dossier.NodeId, party.DocId.Value);
            // An observer is created only when none exists for this DocId on the dossier, so
            // repeated calls do not create duplicates.
            if (existingParty == null)
            {
                // The Type is changed on the passed party object itself before it is saved.
                party.Type = PartyType.Observer;
                return CreateDossierParty(dossier, party, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo, false);
            }

            // When an observer already exists, the passed party is returned unchanged, not the
            // stored observer.
            return party;
        }

        public static void RemoveDossierObserver(F2Dossier dossier, EsdhParty party, UserInfo uinf)
        {
            // Does nothing when the party is not an observer of the dossier.
            var observer = GetObserverParty(dossier.NodeId, party.DocId.Value, uinf);
            if (observer!=null)
            {
                // The node lock is checked only for the party types EnforceNodeLock selects; for
                // those, a locked dossier stops the removal before anything changes.
                if (EnforceNodeLock(observer.Type)) lockService.AssertNotLocked(dossier.NodeId);

                // Read access is taken away, and then the dossier's access is recomputed.
                RemoveReadAccessToNode(observer);

                AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            }
        }

        public static List<PartySuggestionDTO> GetActiveReceiverNodePartiesFromSentDossiers(int docId)
        {
            // For the given sender, this finds active EksternErstatningsmodtager parties on nodes
            // where that docId is an active EksternAfsender, leaving out those that came from a
            // distribution list. ROW_NUMBER keeps one row per receiver, the one with the latest
            // activefrom. cnt counts that receiver's active rows on such nodes. Example: receiver
            // 42 on three of the sender's nodes gives one row with cnt 3 and its latest
            // activefrom. The PartyType values are written into the SQL as integer constants.
            string SQL = $@"
select docId, cnt, activefrom
from 
(
select (select COUNT(receiverParty.docId) cnt from NodeParty receiverParty where 
  receiverParty.PartyType={(int)PartyType.EksternErstatningsmodtager} and
  receiverParty.Active=1 and
  receiverParty.docId = NodeParty.docId and
  exists (
    select top 1 1 
	from NodeParty senderParty 
	where 
	  senderParty.nodeId=receiverParty.nodeId and 
	  senderParty.PartyType={(int)PartyType.EksternAfsender} and 
	  senderParty.Active=1 and
	  senderParty.docId=@docId
	)
) cnt,
docId, name, activefrom, ROW_NUMBER() OVER (PARTITION BY docid order by Activefrom desc)  rown 
from NodeParty 
where 
NodeParty.PartyType={(int)PartyType.EksternErstatningsmodtager} and Active=1 and
docId is not null and
nodeId in (
select nodeId from NodeParty where PartyType={(int)PartyType.EksternAfsender} and Active=1 and docId=@docId
) and FromDistributionlistId is null
) x
 where rown=1 and docId is not null
OPTION (RECOMPILE)";
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(SQL);
            cmd.Parameters.AddWithValue("@docId", docId);

            // The first days of the ranking algorithm, the most frequenctly used should be preferred over the most recently used 
            cmd.Parameters.AddWithValue("@rankingAlgStartDate", SuggestionService.SuggestionServiceAppSettings.RankingAlgorithmStartDate.Value);

            DataSet ds = dbh.SqlQuery(cmd);
            List<PartySuggestionDTO> resultList = new List<PartySuggestionDTO>();
            var table = ds.Tables[0];
            // COUNT gives an int and the other columns are checked by type, so rows with a null or
            // unexpected column are skipped rather than causing a cast error.
            foreach(DataRow row in table.Rows)
            {
                if (row["docId"] != DBNull.Value && row["docId"] is int  &&
                    row["activefrom"] != DBNull.Value && row["activefrom"] is DateTime  &&
                    row["cnt"] != DBNull.Value && row["cnt"] is int) {
                    int docid = (int) row["docId"];
                    DateTime lastUsed = (DateTime) row["activefrom"];
                    int cnt = (int) row["cnt"];
                    // Each row becomes one suggestion: DocId, the last time it was used, and how
                    // many times.
                    resultList.Add(new PartySuggestionDTO{DocId = docid, LastUsed = lastUsed, NumberOfTimesUsed = cnt});
                }
            }
            return resultList;
        }

        public static List<PartySuggestionDTO> GetActiveInvolvedNodePartiesFromDossiers(int docId)
        {
            // This follows the same pattern as the receiver query, but with InvolvedParty parties
            // on nodes where the given docId is an active CaseWorker. So it suggests involved
            // parties from the cases this caseworker has handled, one row per party, with a count
            // and the latest activefrom.
            string SQL = $@"
select docId, cnt, activefrom
from 
(
select (select COUNT(receiverParty.docId) cnt from NodeParty receiverParty where 
  receiverParty.PartyType={(int)PartyType.InvolvedParty} and
  receiverParty.Active=1 and
  receiverParty.docId = NodeParty.docId and
  exists (
    select top 1 1 
	from NodeParty senderParty 
	where 
	  senderParty.nodeId=receiverParty.nodeId and 
	  senderParty.PartyType={(int)PartyType.CaseWorker} and 
	  senderParty.Active=1 and
	  senderParty.docId=@docId
	)
) cnt,
docId, name, activefrom, ROW_NUMBER() OVER (PARTITION BY docid order by Activefrom desc)  rown 
from NodeParty 
where 
NodeParty.PartyType={(int)PartyType.InvolvedParty} and Active=1 and
docId is not null and
nodeId in (
select nodeId from NodeParty where PartyType={(int)PartyType.CaseWorker} and Active=1 and docId=@docId
) and FromDistributionlistId is null
) x
 where rown=1 and docId is not null
OPTION (RECOMPILE)";
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(SQL);
            cmd.Parameters.AddWithValue("@docId", docId);

            // The first days of the ranking algorithm, the most frequenctly used should be preferred over the most recently used 
            cmd.Parameters.AddWithValue("@rankingAlgStartDate", SuggestionService.SuggestionServiceAppSettings.RankingAlgorithmStartDate.Value);

            DataSet ds = dbh.SqlQuery(cmd);
            List<PartySuggestionDTO> resultList = new List<PartySuggestionDTO>();
            var table = ds.Tables[0];
            foreach (DataRow row in table.Rows)
            {
                // Rows with a null or wrongly typed docId, activefrom or cnt are dropped rather
                // than cast.
                if (row["docId"] != DBNull.Value && row["docId"] is int &&
                    row["activefrom"] != DBNull.Value && row["activefrom"] is DateTime &&
                    row["cnt"] != DBNull.Value && row["cnt"] is int)
                {
                    int docid = (int)row["docId"];
                    DateTime lastUsed = (DateTime)row["activefrom"];
                    int cnt = (int)row["cnt"];
                    resultList.Add(new PartySuggestionDTO { DocId = docid, LastUsed = lastUsed, NumberOfTimesUsed = cnt });
                }
            }
            return resultList;
        }

    }
}
