/*
 * Looks up, creates, deactivates, reactivates, deletes and lists security groups, which are stored
 * as organization rows whose organization type is flagged as an access group. Most operations act
 * as the current user and hand persistence to the organization handler and the party handler. All
 * listing methods go through GetSecurityGroups, which builds one SQL statement from optional
 * filters and maps each row to a DTO. The "WithTrustCodes" variants then fill each DTO's trust
 * codes in a second pass. Deletion first tries a real delete and falls back to deactivation when
 * validation rejects it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SecurityGroups;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups
{
    public class SecurityGroupHandler
    {
        /// <summary>
        /// Formats localized messages with placeholders, as used by GetGroupAsPartyOrThrow.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SecurityGroupHandler));

        /// <summary>
        /// Resolved from the container on every access, so each call sees whatever user context the
        /// current user service holds at that moment.
        /// </summary>
        private EsdhUserInfo CurrentUser => ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        private IEsdhOrganizationHandler EsdhOrganizationHandler => ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

        /// <summary>
        /// Returns null when no organization uses the key, and the group when the key belongs to a
        /// security group. When the key belongs to anything else, it throws an ArgumentException.
        /// </summary>
        public EsdhParty GetSecurityGroupBySyncKey(string syncKey)
        {
            // Null, empty or whitespace-only keys throw before any lookup.
            Condition.Requires(syncKey).IsNotNullOrWhiteSpace();
            var groupDocId = EsdhOrganizationHandler.GetDocIdBySyncKey(syncKey);
            if (groupDocId == null)
            {
                return null;
            }
            var result = EsdhPartyHandler.GetSecurityGroupAsEsdhParty(groupDocId.Value, CurrentUser);
            if (result != null)
            {
                return result;
            }
            // The key belongs to something that is not a security group, so it is looked up as an
            // organization only to name it in the exception.
            var otherResult = EsdhPartyHandler.GetOrganizationAsEsdhParty(groupDocId.Value, this.CurrentUser, true);
            if (otherResult != null)
            {
                throw new ArgumentException($"The synchronization-key '{syncKey}' is in use, but not for a security-group. It is used by '{otherResult.Name}' (PartyType={otherResult.DocSearchId})");
            }
            // Neither lookup found a party, so the message can only quote the organization id.
            throw new ArgumentException($"The synchronization-key '{syncKey}' is in use, but not for a security-group. It is used on organizationId '{groupDocId}'");
        }

        /// <summary>
        /// Builds a party flagged as an access group and creates it under the authority. It then
        /// re-reads the stored organization row to get the access group id and the main member
        /// trust id for the result.
        /// </summary>
        public CreateSecurityGroupResult CreateSecurityGroup(string groupName,
            int authorityId,
            string synchronizationKey,
            string trustCodeSynchronizationKey,
            RolePrivilege controlledPrivilege = null,
            bool isDelayedSecurityGroup = false)
        {
            var party = new EsdhParty
            {
                Name = groupName,
                OrganizationType = OrganizationTypeHandler.GetAccessGroupTypeName(),
                IsAccessGroup = true,
                SynchronizationKey = synchronizationKey
            };

            // The group's trust code is synchronized from trustCodeSynchronizationKey.
            var groupParty = EsdhOrganizationHandler.Create(
                parentOrganizationId: authorityId,
                esdhparty: party,
                uinf: this.CurrentUser,
                accessGroupTrustCodeSynchronizationKey: trustCodeSynchronizationKey,
                controlledPrivilege: controlledPrivilege,
                isDelayedSecurityGroup: isDelayedSecurityGroup);

            var orgAPI = new OrganizationAPI();
            var groupOrgDataRow = orgAPI.Get(groupParty.DocId.Value);

            // Both casts assume creation filled these columns, because a DBNull value would make
            // the unboxing cast throw.
            var mainGroupMemberTrustId = (int)groupOrgDataRow["GroupMemberTrustId"];
            var accessGroupId = (int)groupOrgDataRow["AccessGroupId"];

            return new CreateSecurityGroupResult(groupParty, accessGroupId, mainGroupMemberTrustId);
        }

        public EsdhParty DeactivateGroup(int securityGroupDocId)
        {
            Logger.Debug($"Deactivating securityGroup with id {securityGroupDocId}");
            var esdhParty = GetGroupAsPartyOrThrow(securityGroupDocId);
            // Passes true as the third argument, which is the same call DeleteElseDeactivateGroup
            // falls back to when deletion is rejected.
            return EsdhOrganizationHandler.DeleteOrDeactivate(esdhParty, this.CurrentUser, true, false).UpdatedParty;
        }

        public EsdhParty ReactivateGroup(int securityGroupDocId)
        {
            Logger.Debug($"Reactivating securityGroup with id {securityGroupDocId}");
            var esdhParty = GetGroupAsPartyOrThrow(securityGroupDocId);
            var result = EsdhOrganizationHandler.UnDeleteOrReactivate(esdhParty, false, this.CurrentUser);
            return result.UpdatedOrganization;
        }

        /// <summary>
        /// Will try to delete group if it's not in use, else deactivate it
        /// </summary>
        /// <param name="securityGroupDocId"></param>
        /// <returns></returns>
        public DeleteOrDeactivateOrganizationResult DeleteElseDeactivateGroup(int securityGroupDocId)
        {
            Logger.Debug($"Deleting securityGroup with id {securityGroupDocId}");
            // The lookup sits outside the try, so a missing group's ValidationException propagates
            // instead of triggering the deactivate fallback.
            var esdhParty = GetGroupAsPartyOrThrow(securityGroupDocId);
            try
            {
                return EsdhOrganizationHandler.DeleteOrDeactivate(esdhParty, this.CurrentUser, false, false);
            }
            catch (ValidationException)
            {
                // A ValidationException from the delete attempt leads to a second call with true,
                // which deactivates the group instead.
                return EsdhOrganizationHandler.DeleteOrDeactivate(esdhParty, this.CurrentUser, true, false);
            }
        }

        /// <summary>
        /// Throws a localized ValidationException when the party handler returns null for this id
        /// and the current user.
        /// </summary>
        private EsdhParty GetGroupAsPartyOrThrow(int securityGroupDocId)
        {
            var esdhParty = EsdhPartyHandler.GetSecurityGroupAsEsdhParty(securityGroupDocId, this.CurrentUser);
            if (esdhParty == null)
            {
                throw new ValidationException(_("Unable to find securitygroup with id {0}", securityGroupDocId));
            }
            return esdhParty;
        }

        /// <summary>
        /// Decides whether queries must be limited to groups the staff member belongs to. Under the
        /// if-not-administrator option, users with the SecurityGroupAdministrator privilege see
        /// every group. Unknown enum values throw NotImplementedException.
        /// </summary>
        private bool RestrictToMemberGroups(GroupMembershipRestrictionType restriction)
        {
            switch (restriction)
            {
                case GroupMembershipRestrictionType.AllGroups:
                    return false;
                case GroupMembershipRestrictionType.RequireGroupMembership:
                    return true;
                case GroupMembershipRestrictionType.RequireGroupMembershipIfNotAdministrator:
                    return !CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Lists one authority's groups with trust codes, regardless of the caller's memberships.
        /// </summary>
        public List<SecurityGroupDTO> GetSecurityGroupsForAuthority(int authorityId, string docTitle = null, bool onlyWithSynchronizationKey = false, bool onlyActive = false)
        {
            return GetSecurityGroupsWithTrustCodes(GroupMembershipRestrictionType.AllGroups, authorityId, docTitle, onlyWithSynchronizationKey, onlyActive);
        }

        /// <summary>
        /// Groups every security group by authority, looks up each authority's title, then appends
        /// authorities without groups with empty lists. Example: groups in authorities 1 and 3
        /// while GetAuthorities yields 1, 2 and 3 gives entries 1 and 3 in order of first
        /// appearance, then 2 with no groups.
        /// </summary>
        public IEnumerable<SecurityGroupsForAuthority> GetSecurityGroupsForAuthorities()
        {
            var allAuthorityGroups = GetSecurityGroupsWithTrustCodes(GroupMembershipRestrictionType.AllGroups); // Gets groups for all authorities
            var authorityNames =
                EsdhOrganizationHandler.GetAuthorityTitles(allAuthorityGroups.Select(group => group.AuthorityId).Distinct())
                .ToDictionary(pair => pair.Item1, pair => pair.Item2);

            var authorityGroupsResult =
                allAuthorityGroups.GroupBy(
                    g => g.AuthorityId,
                    (authorityId, groups) => new SecurityGroupsForAuthority(authorityId, authorityNames[authorityId], groups.ToList()))
                .ToList();

            foreach (var info in EsdhOrganizationHandler.GetAuthorities())
            {
                if (authorityGroupsResult.Select(a => a.AuthorityId).Contains(info.Id)) { continue; }
                authorityGroupsResult.Add(new SecurityGroupsForAuthority(info.Id, info.Title, new List<SecurityGroupDTO>()));
            }

            return authorityGroupsResult;
        }

        /// <summary>
        /// Returns true when at least one access-group organization in the authority has exactly
        /// this title.
        /// </summary>
        public bool SecurityGroupExistsInAuthority(int authorityId, string groupName)
        {
            const string statement = @"
      SELECT top 1 1
      FROM Organization
      WHERE DocTitle = @docTitle
            AND exists(select 1 from OrganizationType WHERE [name] = Organization.OrganizationType AND IsAccessGroup = 1)
            AND (SELECT dbo.GetOrganizationPartyAuthorityId(Organization.OrganizationId)) = @authorityId";

            var dbHandler = new DBHandler();
            dbHandler.Open();
            var command = dbHandler.BuildCommand(statement);
            command.Parameters.AddWithValue("@authorityId", authorityId);
            command.Parameters.AddWithValue("@docTitle", groupName);
            var result = command.ExecuteScalar();

            // ExecuteScalar returns null when no row matches, so the pattern fails and the method
            // returns false.
            if (result is int status)
            {
                return status == 1;
            }

            return false;
        }

        /// <summary>
        /// Same query as GetAvailableSecurityGroups, with trust codes added afterwards.
        /// </summary>
        public List<SecurityGroupDTO> GetAvailableSecurityGroupsWithTrustCodes(int staffId, string groupName = null,
            int? groupId = null, bool onlyActive = false)
        {
            var availableGroups = GetAvailableSecurityGroups(staffId, groupName, groupId, onlyActive);
            return AddTrustCodesToSecurityGroups(availableGroups);
        }

        /// <summary>
        /// Always limits the result to groups the given staff member belongs to, even for
        /// administrators.
        /// </summary>
        public List<SecurityGroupDTO> GetAvailableSecurityGroups(int staffId, string groupName = null, int? groupId = null, 
            bool onlyActive = false)
        {
            return GetSecurityGroups(GroupMembershipRestrictionType.RequireGroupMembership, staffId: staffId, 
                docTitle: groupName, onlyActive: onlyActive, groupId: groupId);
        }

        /// <summary>
        /// Uses the logged-in user's memberships unless that user is a security group
        /// administrator, who gets all groups.
        /// </summary>
        public List<SecurityGroupDTO> GetAllSecurityGroupsForLoggedInUser()
        {
            return GetSecurityGroupsWithTrustCodes(GroupMembershipRestrictionType.RequireGroupMembershipIfNotAdministrator);
        }

        private List<SecurityGroupDTO> GetSecurityGroupsWithTrustCodes(GroupMembershipRestrictionType membershipRestriction,
            int? authorityId = null, 
            string docTitle = null, 
            bool onlyWithSynchronizationKey = false, 
            bool onlyActive = false, 
            int? staffId = null, 
            int? groupId = null)
        {
            var securityGroups = GetSecurityGroups(membershipRestriction, authorityId, docTitle, onlyWithSynchronizationKey,
                onlyActive, staffId, groupId);
            return AddTrustCodesToSecurityGroups(securityGroups);
        }

        /// <summary>
        /// Mutates and returns the same list, sharing one finder for every group. It relies on each
        /// DTO's TrustCodes list already existing.
        /// </summary>
        private static List<SecurityGroupDTO> AddTrustCodesToSecurityGroups(List<SecurityGroupDTO> securityGroups)
        {
            var trustCodeFinder = new SecurityGroupTrustCodesFinder();
            foreach (var group in securityGroups)
            {
                group.TrustCodes.AddRange(trustCodeFinder.GetTrustCodes(group));
            }

            return securityGroups;
        }

        private List<SecurityGroupDTO> GetSecurityGroups(GroupMembershipRestrictionType membershipRestriction, 
            int? authorityId = null, 
            string docTitle = null,
            bool onlyWithSynchronizationKey = false,
            bool onlyActive = false, 
            int? staffId = null,
            int? groupId = null)
        {
            string statement = @"
        SELECT doctitle as GroupName, accessGroupId as GroupId, Organization.OrganizationId, SynchronizationKey, DocActive, AuthorityForGroup.AuthorityId
        FROM organization
        CROSS APPLY (SELECT dbo.GetOrganizationPartyAuthorityId(Organization.OrganizationId) AuthorityId) AuthorityForGroup
        WHERE exists (select 1 from organizationtype  where name=organizationType and isAccessGroup=1)";
            // Computed once so the membership clause and the @staffId binding below stay in step.
            var restrictToMemberGroups = RestrictToMemberGroups(membershipRestriction);
            if (restrictToMemberGroups)
            {
                statement += " AND accessGroupId IN (select groupID from EmployeeGroup where staffID = @staffId)";
            }
            if (authorityId != null)
                statement += "AND AuthorityForGroup.AuthorityId = @authorityId";
            if (docTitle != null)
                statement += " AND DocTitle = @docTitle";
            // Under standard SQL null comparison, rows with a NULL key are excluded as well as
            // empty ones.
            if (onlyWithSynchronizationKey)
                statement += " AND SynchronizationKey != ''";
            if (onlyActive)
                statement += " AND DocActive = 1";

            if (groupId != null)
                statement += " AND accessGroupId = @groupId";

            var dbHandler = new DBHandler();
            dbHandler.Open();
            var command = dbHandler.BuildCommand(statement);
            if (authorityId != null)
                command.Parameters.AddWithValue("@authorityId", authorityId);
            if (docTitle != null)
                command.Parameters.AddWithValue("@docTitle", docTitle);

            if (groupId != null)
                command.Parameters.AddWithValue("@groupId", groupId);

            if (restrictToMemberGroups)
            {
                // Without an explicit staffId, membership is checked against the current user.
                command.Parameters.AddWithValue("@staffId", staffId ?? CurrentUser.StaffId);
            }
            // Only the first result table is read.
            DataSet ds = dbHandler.SqlQuery(command, "x");
            var rs = new List<SecurityGroupDTO>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                rs.Add(CreateCropFromDataRow(dr));
            }
            return rs;
        }

        /// <summary>
        /// A null or non-1 DocActive maps to inactive. Null names and keys take defaults, while
        /// GroupId, OrganizationId and AuthorityId are read with Get rather than GetWithDefault.
        /// TrustCodes starts empty for AddTrustCodesToSecurityGroups to fill.
        /// </summary>
        private SecurityGroupDTO CreateCropFromDataRow(DataRow dr)
        {
            return new SecurityGroupDTO
            {
                GroupName = dr.GetWithDefault<string>("GroupName"),
                GroupId = dr.Get<int>("GroupId"),
                DocId = dr.Get<int>("OrganizationId"),
                SynchronizationKey = dr.GetWithDefault<string>("SynchronizationKey"),
                Active = dr.GetWithDefault<int?>("DocActive") == 1,
                AuthorityId = dr.Get<int>("AuthorityId"),
                TrustCodes = new List<int>()
            };
        }
    }
}
