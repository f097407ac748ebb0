/*
 * Reads and changes teams, which are organizations whose organization type is flagged as a team,
 * and the users who belong to them as members or administrators. Queries build SQL text, bind
 * parameters through DBHandler and map each returned row to a Team or TeamParty. Changes to
 * memberships and to the team organization itself go through MembershipEsdhApi, EsdhOrganization
 * and EsdhPartyHandler, acting as the current user. That user's context is resolved once in the
 * constructor and used by every later call on the same instance. Member and administrator roles
 * differ only in the trust code used to filter or write memberships.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PrivaVia.ErrorHandling;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.Teams;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;

namespace PrivaVia.Cabinet.Server.Server.Teams
{
    public class TeamHandler
    {
        /// <summary>
        /// Localizes a format string with its arguments; used to build the user-facing messages of
        /// some exceptions, such as _("Team with id {0} not found", teamId).
        /// </summary>
        private static readonly PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;
            
        //This is hard-coded as this is how the implementation looks in TrustTable
        private const int TeamAdminTrustCode = 1101;
        /// <summary>
        /// Memberships with this trust code count as team members and those with TeamAdminTrustCode
        /// as administrators; every member/administrator method pair below differs only in which of
        /// the two it passes on.
        /// </summary>
        private const int TeamMemberTrustCode = 1103;

        /// <summary>
        /// Current user's context, taken once when the handler is built. All authority filtering
        /// and every membership or organization change uses CurrentUserInfo from it.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation { get; set; }
        public TeamHandler()
        {
            // Resolved from the container at construction, so a handler acts for the user whose
            // context is active when it is created.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        }

        


        /// <summary>
        /// Search Teams. Results limited to those the current user has permission to view
        /// </summary>
        /// <param name="teamTitleFilter"></param>
        /// <param name="teamMemberUserDocId"></param>
        /// <param name="teamAdminUserDocId"></param>
        /// <returns></returns>
        public List<Team> Search(string teamTitleFilter=null, int? teamMemberUserDocId=null, int? teamAdminUserDocId=null)
        {

            // Each optional filter starts as an empty string and becomes an extra AND clause only
            // when its argument is given, so omitted filters add nothing to the WHERE clause.
            var memberSearchCriteria = "";
            if (teamMemberUserDocId.HasValue) memberSearchCriteria = @"AND @teamMemberUserDocId in (SELECT MBR2.Id FROM membership MS2
				                                                                      JOIN TrustCode T2 ON T2.TrustCode=MS2.TrustCode
				                                                                      JOIN [user] MBR2 ON MBR2.StaffId=MS2.StaffId
				                                                                      WHERE MS2.TrustCode=@TeamMemberTrustCode and MS2.orgId = O1.organizationId and MBR2.docActive=1 and MS2.endDate>GETDATE())
                                 ";

            // This admin filter compares the trust code with the literal 1101, the same value as
            // TeamAdminTrustCode, rather than with a bound parameter, so no admin trust code
            // parameter is added below.
            var adminSearchCriteria = "";
            if (teamAdminUserDocId.HasValue) adminSearchCriteria = @"AND @teamAdminUserDocId in (SELECT MBR2.Id 
                                                               FROM membership MS2
				                                                       JOIN TrustCode T2 ON T2.TrustCode=MS2.TrustCode
				                                                       JOIN [user] MBR2 ON MBR2.StaffId=MS2.StaffId
				                                                       WHERE MS2.TrustCode=1101 and MS2.orgId = O1.organizationId and MBR2.docActive=1 and MS2.endDate>GETDATE())
                           ";

            var titleFilterCriteria = "";
            // Null and empty titles both skip the title filter, so an empty string matches every
            // title.
            if (!string.IsNullOrEmpty(teamTitleFilter)) titleFilterCriteria = " AND O1.docTitle like @teamTitleFilter";

            // Returns only team-type organizations under the current user's authority, ordered by
            // title. TeamSize counts unexpired member-trust-code memberships of active users. For
            // a team with three active members, one inactive member and one expired membership,
            // TeamSize is 3.
            var query = @"
                    SELECT 
                    organizationId,
                    O1.docSearchId,
                    O1.docTitle,
                    O1.docActive,
                    O1.accessGroupId,
                    O1.synchronizationKey,
                    Groups.groupdesc,
                    (SELECT COUNT(*) 
                      FROM membership MS1 
                      JOIN TrustCode T2 ON T2.TrustCode=MS1.TrustCode
                      JOIN [user] MBR2 ON MBR2.StaffId=MS1.StaffId
                      WHERE MS1.TrustCode=@TeamMemberTrustCode and MS1.orgId = O1.organizationId and MBR2.docActive=1 and MS1.endDate>GETDATE()) TeamSize
                    FROM Organization O1 
                    JOIN Groups on Groups.GroupId = O1.AccessGroupId
                    WHERE 
                      organizationtype in (select name from  OrganizationType where  isTeam=1 ) and
                      dbo.GetOrganizationPartyAuthorityId(O1.organizationId) = @CurrentUsersAuthority " + 
                          memberSearchCriteria + adminSearchCriteria + titleFilterCriteria + " order by O1.docTitle";

            var db = new DBHandler();
            var command = db.BuildCommand(query);
            command.Parameters.AddWithValue("TeamMemberTrustCode", TeamMemberTrustCode);
            command.Parameters.AddWithValue("CurrentUsersAuthority",CurrentUserInformation.CurrentUserInfo.AuthorityId);
            // Wraps the filter in wildcards for a substring match: "sales" becomes "%sales%" and
            // matches "Field sales team". Any % or _ typed by the caller stays a wildcard.
            if(!string.IsNullOrEmpty(teamTitleFilter)) command.Parameters.AddWithValue("teamTitleFilter", "%" + teamTitleFilter+"%");
            if(teamMemberUserDocId.HasValue) command.Parameters.AddWithValue("teamMemberUserDocId", teamMemberUserDocId.Value);
            if (teamAdminUserDocId.HasValue) command.Parameters.AddWithValue("teamAdminUserDocId", teamAdminUserDocId.Value);

            var result = db.SqlQuery(command);
           
            var teams = new List<Team>();
            // Every row carries a TeamSize column here, so TeamObjectFromDataRow fills the team
            // size for search results.
            foreach (DataRow r in result.Tables[0].Rows)
            {
                var team = TeamObjectFromDataRow(r);
                teams.Add(team);
            }
            return teams;
        }


        /// <summary>
        /// Creates the team under the current user's authority with the team organization type,
        /// then reloads it so the caller gets a Team built the same way as one from GetTeam.
        /// AuthorityId.Value throws InvalidOperationException if the user has no authority.
        /// </summary>
        public Team CreateTeam(string title, string syncKey, bool active=true)
        {
            var currentUser = CurrentUserInformation.CurrentUserInfo;
            var currentUserAuthorityId = currentUser.AuthorityId.Value;
            var orgType = OrganizationTypeHandler.GetTeamOrgType();

            var teamParty = new EsdhParty();
            teamParty.OrganizationType = orgType.Name;
            teamParty.IsOrganization = true;
            teamParty.Name = title;
            teamParty.SynchronizationKey = syncKey;

            // The returned value is not read; the new team is found through teamParty.DocId
            // afterwards.
            var result =
                EsdhOrganization.Create( currentUserAuthorityId, teamParty, currentUser, isTeam: true);

            // Relies on Create having filled teamParty.DocId. If it is still null, .Value throws
            // InvalidOperationException before any lookup is made.
            return GetExistingTeam(teamParty.DocId.Value);
        }

        /// <summary>
        /// Get team. 
        /// </summary>
        /// <param name="teamId"></param>
        /// <returns></returns>
        public Team GetExistingTeam(int teamId)
        {
            var team = GetTeam(teamId);
            // Turns the null from GetTeam into a ValidationException, for callers that need the
            // team to exist.
            if (team == null) throw new ValidationException("Team with id {0} not found", teamId);
            return team;
        }

        /// <summary>
        /// Unlike Search, this is not limited to the current user's authority. It returns null when
        /// the id is not a team-type organization, or when the query does not give exactly one row.
        /// </summary>
        public Team GetTeam(int TeamId)
        {
            // This query has no TeamSize column, so teams returned from here have a null team size
            // (see TeamObjectFromDataRow).
            const string query = @"SELECT 
                      OrganizationId,
                      docSearchId,
                      doctitle,
                      docActive,
                      accessGroupId,
                      synchronizationKey,
                      Groups.groupdesc 
                      FROM Organization 
                      JOIN OrganizationType on OrganizationType.Name = Organization.OrganizationType and isTeam=1
                      JOIN Groups on Groups.GroupId = Organization.AccessGroupId
                      WHERE OrganizationId=@TeamId";

            var db = new DBHandler();
            var command = db.BuildCommand(query);
            command.Parameters.AddWithValue("@TeamId", TeamId);

            var result = db.SqlQuery(command);
            
            //should only return one
            if (result.Tables[0].Rows.Count != 1) return null;


            var r = result.Tables[0].Rows[0];
            return TeamObjectFromDataRow(r);
        }

        /// <summary>
        /// Returns the id of a team-type organization whose synchronization key equals syncKey, or
        /// null if none matches. TOP 1 caps the result at one row, so with several matches one
        /// unordered match is returned.
        /// </summary>
        public int? GetTeamIdFromSyncKey(string syncKey)
        {
            const string query = @"select top 1 organizationId
                      from OrganizationDetails
                      join OrganizationType on OrganizationType.Name = OrganizationDetails.OrganizationType and OrganizationType.isTeam=1
                      where synchronizationKey = @SyncKey";

            var db = new DBHandler();
            var command = db.BuildCommand(query);
            command.Parameters.AddWithValue("@SyncKey", syncKey);

            var result = db.SqlQuery(command);
            

            //should only return one
            if (result.Tables[0].Rows.Count != 1) return null;

            var r = result.Tables[0].Rows[0];
            // Read as "OrganizationId"; DataRow column lookup ignores case, so the lower-case
            // alias in the query still matches.
            return (int)r["OrganizationId"];
        }

        /// <summary>
        /// Get n first members (in alphabetical order) from each team.
        /// For movie making
        /// </summary>
        /// <param name="n"></param>
        /// <param name="teamIdList"></param>
        /// <returns></returns>
        public Dictionary<int,List<string>> GetPartialMemberListsFromEachTeam(int n, List<int> teamIdList)
        {
            // Every requested team id gets a list, empty if the team has no qualifying members, so
            // callers can index the result by any id they passed in.
            var result = new Dictionary<int, List<string>>();
            // A null or empty list returns an empty dictionary without querying; an empty IN ()
            // would also be invalid SQL.
            if (teamIdList == null || teamIdList.Count == 0) return result;
            foreach (var teamDocId in teamIdList) result[teamDocId]=new List<string>();
            // The ids are ints, so the joined text holds only digits, minus signs and commas, e.g.
            // [4, 9] becomes "and Organization.Id in (4,9)".
            var teamSearchCriteria = "and Organization.Id in (" + String.Join(",",teamIdList) + ")";

            // ROW_NUMBER restarts for each team and is ordered by user title, so RowNo <= @n keeps
            // each team's first n active, unexpired members alphabetically. With n = 2 and members
            // Eve, Bo and Al, the list is Al, Bo.
            var query = @"WITH FirstMembersFromEachTeam AS
                    (                        
                    SELECT 
                    Organization.id TeamDocId,
                    Organization.docTitle TeamName,
                    MemberShip.Id MembershipId,
                    [User].UserId,
                    [User].docTitle UserName,
                    TrustCode.TrustCode,
                    TrustCode.TrustName,
                    ROW_NUMBER() over (Partition by Organization.Id order by [User].docTitle) as RowNo
                    FROM Organization 
                    JOIN membership ON orgId=Organization.OrganizationId
                    JOIN TrustCode ON TrustCode.TrustCode=Membership.TrustCode
                    JOIN [user] ON [User].StaffId=membership.StaffId
                    JOIN OrganizationType on OrganizationType.Name = organizationType and isTeam=1 
                    WHERE 
                    Membership.TrustCode=@TeamMemberTrustCode
                    " + teamSearchCriteria+@"
                    and [User].docActive=1 and EndDate>GETDATE()
                    )
                    select * from FirstMembersFromEachTeam where RowNo <= @n";

            var db = new DBHandler();
            var command = db.BuildCommand(query);
            // With n = 0 or below no row passes RowNo <= @n, so every list stays empty.
            command.Parameters.AddWithValue("n",n);
            command.Parameters.AddWithValue("TeamMemberTrustCode",TeamMemberTrustCode);
            var ds = db.SqlQuery(command);
            
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                var teamId = (int)r["TeamDocId"];
                // Rows come back in the order SQL Server returns them. The CTE has no outer ORDER
                // BY, so the alphabetical order inside each list follows the row numbering only as
                // far as that output order does.
                result[teamId].Add((string) r["UserName"]);
            }

            return result;
        }

        /// <summary>
        /// Get admin lists from each team, e.g. for movie making
        /// </summary>
        /// <param name="teamIdList"></param>
        /// <returns></returns>
        public Dictionary<int, List<string>> GetAdminListsFromEachTeam(List<int> teamIdList)
        {
            // Same shape as GetPartialMemberListsFromEachTeam: every requested id is pre-seeded
            // with an empty list and a null or empty input skips the query.
            var result = new Dictionary<int, List<string>>();
            if (teamIdList == null || teamIdList.Count == 0) return result;
            foreach (var teamDocId in teamIdList) result[teamDocId] = new List<string>();
            var teamSearchCriteria = "and Organization.Id in (" + String.Join(",", teamIdList) + ")";

            // Unlike the member lists, there is no cap and no ordering; each team gets all of its
            // active administrators with unexpired memberships, in whatever order the database
            // returns them.
            var query = @"SELECT 
                    Organization.id TeamDocId,
                    [User].docTitle UserName
                    FROM Organization 
                    JOIN membership ON orgId=Organization.OrganizationId
                    JOIN TrustCode ON TrustCode.TrustCode=Membership.TrustCode
                    JOIN [user] ON [user].StaffId=membership.StaffId
                    JOIN OrganizationType on OrganizationType.Name = OrganizationType and isTeam=1 
                    WHERE 
                    Membership.TrustCode=@TeamAdminTrustCode
                    " + teamSearchCriteria + @"
                    and [User].docActive=1 and EndDate>GETDATE()";

            var db = new DBHandler();
            var command = db.BuildCommand(query);
            command.Parameters.AddWithValue("TeamAdminTrustCode",TeamAdminTrustCode);
            var ds = db.SqlQuery(command);
            
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                var teamId = (int)r["TeamDocId"];
                result[teamId].Add((string)r["UserName"]);
            }

            return result;
        }

        #region Get team parts
        /// <summary>
        /// Returns list of team parties. This is for backend usage - for use in UI should be using TeamParty object
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="activeUsersOnly"></param>
        /// <returns></returns>
        public List<TeamParty> GetParties(int teamId, int trustCode, bool activeUsersOnly = false)
        {
            // The value read here is not passed to the query, so results are not restricted to the
            // current user's authority.
            var currentUserInfo = CurrentUserInformation.CurrentUserInfo;
            var activeSearchCriteria = "";
            // Without this clause inactive users are included, but memberships whose EndDate has
            // passed are always excluded.
            if (activeUsersOnly) activeSearchCriteria = " and [User].docActive=1 ";


            //Find distinct people across all units where they have 'team member' authority
            var query = @"SELECT MemberShip.Id MembershipId,
                            [User].UserId,
                            [User].docTitle UserName,
                            TrustCode.TrustCode,
                            TrustCode.TrustName,
                            [User].*  
                              FROM Organization 
                              JOIN membership ON orgId=Organization.OrganizationId
                              JOIN TrustCode ON TrustCode.TrustCode=Membership.TrustCode
                              JOIN [user] ON [user].StaffId=membership.StaffId
                              JOIN OrganizationType on OrganizationType.Name = OrganizationType and isTeam=1 
                       WHERE Membership.TrustCode=@trustCode and organizationId=@TeamId AND EndDate>GETDATE()" + activeSearchCriteria;

            // The query also selects [User].*, but only the aliased columns are read below; each
            // row becomes one TeamParty carrying the given teamId.
            var db = new DBHandler();
            var command = db.BuildCommand(query);
            command.Parameters.AddWithValue("TeamId", teamId);
            command.Parameters.AddWithValue("trustCode", trustCode);

            var ds = db.SqlQuery(command);

            var list = new List<TeamParty>();
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                var m = new TeamParty((int)r["UserId"],(string)r["UserName"], (int)r["MembershipId"], (int)r["TrustCode"], (string)r["TrustName"],teamId);
                list.Add(m);    
            }

            return list;
        }


        /// <summary>
        /// Convenience wrapper over GetParties using the member trust code.
        /// </summary>
        public List<TeamParty> GetMembers(int teamId, bool activeUsersOnly = false)
        {
            return GetParties(teamId, TeamMemberTrustCode, activeUsersOnly);
        }

        /// <summary>
        /// Convenience wrapper over GetParties using the administrator trust code.
        /// </summary>
        public List<TeamParty> GetAdministrators(int teamId, bool activeUsersOnly = false)
        {
            return GetParties(teamId, TeamAdminTrustCode, activeUsersOnly);
        }
        #endregion

        #region Add/remove parties
        /// <summary>
        /// Each wrapper passes the matching trust code to AddPartiesToTeam.
        /// </summary>
        public void AddMembersToTeam(int teamId, List<int> userdocIds)
        {
            AddPartiesToTeam(teamId, userdocIds, TeamMemberTrustCode);
        }
        public void AddAdministratorsToTeam(int teamId, List<int> userdocIds)
        {
            AddPartiesToTeam(teamId, userdocIds, TeamAdminTrustCode);
        }

        /// <summary>
        /// Add party/parties to team with specific trustcode
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="userdocIds"></param>
        /// <param name="trustCode"></param>
        public void AddPartiesToTeam(int teamId, List<int> userdocIds, int trustCode)
        {
            // A null list is rejected, while an empty list passes the team check and then adds
            // nothing.
            if (userdocIds == null) throw new ApplicationException("Expecting non null userDocId list");
            var currentUserInfo = CurrentUserInformation.CurrentUserInfo;

            // Confirms the team exists as a party for the current user before any membership is
            // written; a missing team throws MissingResourceException with a localized message.
            var teamParty = EsdhPartyHandler.GetTeamAsEsdhParty(teamId, currentUserInfo);
            if (teamParty == null) throw new MissingResourceException(_("Team with id {0} not found",teamId));

            var membershipApi = new MembershipEsdhApi(currentUserInfo);

            // Trust code is looked up once and reused for every user in the loop.
            var trustCodeObject = membershipApi.GetTrustCodeByTrustCode(trustCode);

            foreach (var userDocId in userdocIds)
            {
                var staffId = UserHandler.GetStaffId(userDocId);
                // Users who already hold this trust code in the team are skipped, so re-adding an
                // existing member leaves their membership unchanged.
                var alreadyExist = membershipApi.UserHasTrustCodeInUnit(staffId,trustCode,teamId);
                if (alreadyExist) continue;

                // Each user is saved separately with a one-element list, so a failure partway
                // through leaves the users handled earlier already added.
                var membership = membershipApi.MakeMembershipObject(userDocId, teamId, trustCodeObject);
                var membershipList = new List<MembershipObject>();
                membershipList.Add(membership);
                membershipApi.SaveMemberships(userDocId, membershipList, true, false, true, null);
            }
        }

        /// <summary>
        /// No-list overload: removes every administrator of the team, inactive users included.
        /// </summary>
        public void RemoveAdministratorsFromTeam(int teamId)
        {
            var administrators = GetAdministrators(teamId, false);
            RemoveAdministratorsFromTeam(teamId, administrators);
        }
        /// <summary>
        /// Reduces the party objects to their user ids.
        /// </summary>
        public void RemoveAdministratorsFromTeam(int teamId, List<TeamParty> administratorsToRemove)
        {
            RemoveAdministratorsFromTeam(teamId, administratorsToRemove.Select(m => m.UserId).ToList());
        }
        public void RemoveAdministratorsFromTeam(int teamId, List<int> userDocIds)
        {
            RemovePartiesFromTeam(teamId, userDocIds, TeamAdminTrustCode);
        }

        /// <summary>
        /// No-list overload: removes every member of the team, inactive users included.
        /// </summary>
        public void RemoveMembersFromTeam(int teamId)
        {
            var members = GetMembers(teamId, false);
            RemoveMembersFromTeam(teamId, members);
        }
        public void RemoveMembersFromTeam(int teamId, List<TeamParty> membersToRemove)
        {
            RemoveMembersFromTeam(teamId, membersToRemove.Select(m => m.UserId).ToList());
        }
        public void RemoveMembersFromTeam(int teamId, List<int> userDocIds)
        {
            RemovePartiesFromTeam(teamId, userDocIds, TeamMemberTrustCode);
        }

        /// <summary>
        /// Remove party/parties from team (deactivate membership)
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="userDocIds"></param>
        /// <param name="trustCode"></param>
        public void RemovePartiesFromTeam(int teamId, List<int> userDocIds, int trustCode)
        {
            // Mirrors AddPartiesToTeam, except that the team check's message carries no id.
            var currentUserInfo = CurrentUserInformation.CurrentUserInfo;

            var teamParty = EsdhPartyHandler.GetTeamAsEsdhParty(teamId, currentUserInfo);
            if (teamParty == null) throw new MissingResourceException(_("Team not found"));

            var membershipApi = new MembershipEsdhApi(currentUserInfo);

            foreach (var userDocId in userDocIds)
            {
                var staffId = UserHandler.GetStaffId(userDocId);
                // Users without this trust code in the team are skipped, so ids that are not
                // members are ignored.
                var partyExists = membershipApi.UserHasTrustCodeInUnit(staffId,trustCode,teamId);
                if (!partyExists) continue;
                
                // Removes by rewriting the user's full membership set: all memberships are loaded,
                // only those matching both this trust code and this team are dropped, and the rest
                // are saved back. If a user is a member of team 5 and also holds another trust
                // code in team 5, only the membership with the given trust code goes.
                var allMemberships = membershipApi.GetMembershipsByStaffId(staffId);
                //Don't remove specific membership. This does not work for all cases, e.g. if a person is 'team member' AND person is for example 'contact'
                var remainingMemberships = allMemberships.Where(m => (m.TrustCode!=trustCode || m.OrgId!=teamId)).ToList();
                // Saved per user, so earlier users stay removed if a later save throws.
                membershipApi.SaveMemberships(userDocId, remainingMemberships, true, true, true, null);
            }
        }
        #endregion

        /// <summary>
        /// Throws if the team cannot be found or if the reactivation result reports no success.
        /// </summary>
        public void ReactivateTeam(int teamId)
        {
            var teamParty = GetExistingTeamAsEsdhParty(teamId);
            var success = EsdhOrganization.UnDeleteOrReactivate(teamParty, false, CurrentUserInformation.CurrentUserInfo).Success;
            if (!success) throw new ApplicationException($"Failed reactivating team with id {teamId}");
        }
        public void DeactivateTeam(int teamId)
        {
            var teamParty = GetExistingTeamAsEsdhParty(teamId);

            // Reason code passed to DeleteOrDeactivate, named for the "other" reason.
            const int deactivateReasonOther = 1;
            var resultCode = EsdhOrganization.DeleteOrDeactivate(teamParty, CurrentUserInformation.CurrentUserInfo, true, false, deactivateReasonOther).ResultCode;
            // Only the Deactivated result counts as success; any other result code is reported in
            // the exception.
            var success = resultCode == DeleteOrDeactivateResultEnum.Deactivated;
            if (!success) throw new ApplicationException($"Failed deactivating team with id {teamId}. Returned result code {resultCode}");
        }
        /// <summary>
        /// True only when the team has active subparties with the member trust code; subparties
        /// that are only inactive give false.
        /// </summary>
        public bool TeamHasMembers(int teamId)
        {
            bool hasActiveSubParties, hasInactiveSubParties;
            List<string> subpartyNames;
            bool admin;
            // Only hasActiveSubParties is used; the other out values are discarded.
            EsdhOrganization.HasSubParties(teamId, TeamMemberTrustCode, out hasActiveSubParties, out hasInactiveSubParties,
                1, out subpartyNames, out admin);
            return hasActiveSubParties;
        }
        /// <summary>
        /// Order matters: the usage and member checks run before anything changes, then
        /// administrators are removed, then the organization is deleted. A refusal at either check
        /// leaves the team and its administrators untouched.
        /// </summary>
        public void DeleteTeam(int teamId)
        {
            // A team used as a node party, as a replacement or as a security group is refused
            // before the member check.
            if (IsTeamUsedOrReplacingOther(teamId)) throw new ApplicationException($"Team with id {teamId} is not deletable");
            //Team should only be delete if it has no members left
            // The exception thrown here is AccessDeniedException, while the other refusals throw
            // ApplicationException.
            if (TeamHasMembers(teamId)) throw new AccessDeniedException(_("Failed deleting team with id {0}. The team has members", teamId));
            // Administrators are removed before the delete call, so if the delete then fails the
            // team is left without administrators.
            RemoveAdministratorsFromTeam(teamId);
            var teamParty = GetExistingTeamAsEsdhParty(teamId);
            const int deactivateReasonOther = 1;
            // Compared with DeactivateTeam, the two flags are swapped, and only the Deleted result
            // counts as success.
            var resultCode = EsdhOrganization.DeleteOrDeactivate(teamParty, CurrentUserInformation.CurrentUserInfo, false, true, deactivateReasonOther).ResultCode;
            var success = resultCode == DeleteOrDeactivateResultEnum.Deleted;
            if (!success) throw new ApplicationException($"Failed deleting team with id {teamId}. Returned result code {resultCode}");
        }

        /// <summary>
        /// True if any of the three usage checks finds the team referenced; evaluation stops at the
        /// first true.
        /// </summary>
        public bool IsTeamUsedOrReplacingOther(int teamId)
        {
            return EsdhOrganization.UsedAsNodeParty(teamId) ||
                EsdhOrganization.UsedAsReplacedBy(teamId) ||
                EsdhOrganization.UsedAsSecurityGroup(teamId);
        }

        /// <summary>
        /// Shared lookup for reactivate, deactivate and delete; a missing team becomes an
        /// ApplicationException.
        /// </summary>
        private EsdhParty GetExistingTeamAsEsdhParty(int teamId)
        {
            var teamParty = EsdhPartyHandler.GetTeamAsEsdhParty(teamId, CurrentUserInformation.CurrentUserInfo);
            if (teamParty == null) throw new ApplicationException($"Team organization with id {teamId} not found");
            return teamParty;
        }

        public void UpdateSyncronizationKey(int teamId, string newSyncKey)
        {
            var userInfo = CurrentUserInformation.CurrentUserInfo;
            // A null key is a no-op, while an empty string is written as the new key.
            if (newSyncKey != null)
            {
                var party = EsdhPartyHandler.GetTeamAsEsdhParty(teamId, userInfo);
                if (party == null) throw new ApplicationException($"Team organization with id {teamId} not found");
                party.SynchronizationKey = newSyncKey;
                EsdhOrganization.Update(party, userInfo, false, null, null);
            }
        }
        /// <summary>
        /// Same pattern as UpdateSyncronizationKey: a null name changes nothing, any other value,
        /// including an empty string, is saved.
        /// </summary>
        public void RenameTeam(int teamId, string newName)
        {
            var userInfo = CurrentUserInformation.CurrentUserInfo;
            if (newName != null)
            {
                var party = EsdhPartyHandler.GetTeamAsEsdhParty(teamId, userInfo);
                if (party == null) throw new ApplicationException($"Team organization with id {teamId} not found");
                party.Name = newName;
                EsdhOrganization.Update(party, userInfo, false, null, null);
            }
        }



        /// <summary>
        /// Replaces teams in list with team members
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public List<EsdhParty> ExpandTeams(List<EsdhParty> src)
        {
            // Keeps the order of src and replaces each team in place by its active members;
            // non-team parties are copied as they are. A null src throws NullReferenceException.
            var expandedList = new List<EsdhParty>();
            foreach (var party in src)
            {
                // A team member who is also listed directly, or who belongs to two listed teams,
                // appears more than once; no duplicates are removed.
                if (party.IsTeam)
                    expandedList.AddRange(ExpandTeam(party));
                else
                    expandedList.Add(party);
            }
            return expandedList;
        }

        /// <summary>
        /// Replaces team with list of team members
        /// </summary>
        /// <param name="teamParty"></param>
        /// <returns></returns>
        public IEnumerable<EsdhParty> ExpandTeam(EsdhParty teamParty)
        {
            // Rejects null input and non-team parties before querying.
            if (teamParty == null) throw new ApplicationException("Expecting a non-null party");
            if (!teamParty.IsTeam)
                throw new ApplicationException($"Party with id {teamParty.Id} is not a team");

            var expandedList = new List<EsdhParty>();
            // Only active users are expanded; each membership is then resolved back to a full user
            // party through its membership id.
            var members = GetMembers(teamParty.DocId.Value, true);
            foreach (var member in members)
                expandedList.Add(EsdhPartyHandler.GetUserByMembershipId(member.MembershipId, CurrentUserInformation.CurrentUserInfo));

            return expandedList;
        }

        /// <summary>
        /// Shared by Search and GetTeam to map one row to a Team.
        /// </summary>
        private static Team TeamObjectFromDataRow(DataRow r)
        {
            var active = false;
            // docActive is stored as an integer; any positive value means active, and zero or a
            // negative value means inactive.
            var activeIntCol = (int?)r["docActive"];
            if (activeIntCol.HasValue) active = activeIntCol.Value > 0;

            int? teamSize= null;
            // GetTeam's query has no TeamSize column, so reading it throws there; the catch leaves
            // teamSize null in that case.
            try { teamSize = (int?)r["TeamSize"]; } catch (Exception){ }

            string syncKey = null;
            // An empty synchronization key is normalized to null, so callers see null for both
            // missing and empty keys.
            var syncKeyCol = r.Field<string>("synchronizationKey");
            if (!string.IsNullOrEmpty(syncKeyCol)) syncKey = syncKeyCol;

            var team = new Team(
                    (int)r["organizationId"],
                    r.Field<int?>("docSearchId"),
                    (string)r["doctitle"],
                    active,
                    teamSize,(string)r["groupdesc"],
                    (int)r["accessGroupId"],
                    syncKey);
            return team;
        }

        /// <summary>
        /// Answered from the current user's own membership data rather than from a database query
        /// in this class.
        /// </summary>
        public bool CurrentUserIsTeamAdmin(int teamDocId)
        {
            return CurrentUserInformation.CurrentUserInfo.HasMembership(teamDocId, TeamAdminTrustCode);
        }

    }
}
