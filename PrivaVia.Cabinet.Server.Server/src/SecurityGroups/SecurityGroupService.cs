/*
 * Exposes security-group operations as service calls: creating, renaming, deleting or
 * deactivating, reactivating, adding and removing members, reading group properties and member
 * lists, and importing groups from a file. Each operation that changes data first checks that the
 * current user holds the SecurityGroupAdministrator privilege, then hands the work to
 * SecurityGroupHandler, EsdhPartyHandler, EsdhOrganization or MembershipEsdhApi. A group is
 * addressed by several ids: an access-group id, a document id and a doc-search id. The membership
 * methods translate group id to doc-search id to party before reading the group's trust code.
 * Member lists come from one SQL query over many group ids and are then spread onto each group's
 * DTO by group id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Import;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SecurityGroups;
using PrivaVia.Product.F2.Common.SecurityGroups.Interfaces;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups
{
    public class SecurityGroupService
    {
        /// <summary>
        /// Localizes user-facing messages; format arguments such as the ids in the lookup-failure
        /// messages below are passed through with the text.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize; 
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SecurityGroupService));

        /// <summary>
        /// Expression-bodied, so the container is asked on every access and each call sees the user
        /// context current at that moment rather than a value cached in a field.
        /// </summary>
        private static ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private static ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private static EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// Delayed entry point: the privilege stored in the create args is passed through and
        /// isDelayedSecurityGroup is set to true. The same name, privilege and authority checks as
        /// a direct call apply.
        /// </summary>
        internal void DelayedCreateSecurityGroup(DelayedActionCreateSecurityGroupArgs args) =>
            CreateSecurityGroup(args.CreateArgs, args.CreateArgs.ControlledPrivilege, isDelayedSecurityGroup: true);

        /// <summary>
        /// Checks run in order: non-null args, a non-blank name, the administrator privilege, then
        /// that AuthorityId names a party that is an authority. Only after all pass does
        /// SecurityGroupHandler create the group with both synchronization keys and the optional
        /// privilege.
        /// </summary>
        [OSGi] public CreateSecurityGroupResult CreateSecurityGroup(CreateSecurityGroupArgs args, RolePrivilege controlledPrivilege = null, bool isDelayedSecurityGroup = false)
        {
            Condition.Requires(args).IsNotNull();

            Logger.DebugFormat("Creating securitygroup with name: {0}", args.Name);
            if (string.IsNullOrWhiteSpace(args.Name))
                throw new ValidationException(_("The securitygroup must have a name"));

            VerifyCurrentUserIsSecurityGroupAdministrator();
            VerifyIsAuthorityId(args.AuthorityId);

            return new SecurityGroupHandler().CreateSecurityGroup(args.Name, args.AuthorityId, args.SynchonizationKey, args.TrustCodeSynchronizationKey, controlledPrivilege: controlledPrivilege, isDelayedSecurityGroup: isDelayedSecurityGroup);
        }

        [OSGi] public void UpdateSecurityGroup(IUpdateSecurityGroupArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Logger.Debug($"Changing name for securityGroup with id {args.SecurityGroupDocId} to '{args.Name}'");
            if (string.IsNullOrWhiteSpace(args.Name))
                throw new ValidationException(_("The securitygroup must have a name"));
            VerifyCurrentUserIsSecurityGroupAdministrator();

            // The group is loaded with the current user's rights; if nothing is found, a
            // ValidationException is thrown with the requested id. Name and SynchronizationKey are
            // both assigned from args, the key even when it is null, before
            // EsdhOrganization.Update stores the party.
            EsdhParty group = EsdhPartyHandler.GetSecurityGroupAsEsdhParty(args.SecurityGroupDocId, CurrentUserInfo) ?? throw new ValidationException(_("Unable to find securitygroup with id {0}", args.SecurityGroupDocId));
            group.Name = args.Name;
            group.SynchronizationKey = args.SynchronizationKey;

            EsdhOrganization.Update(group, CurrentUserInfo);
        }

        /// <summary>
        /// Whether the group is deleted or only deactivated is decided inside
        /// SecurityGroupHandler.DeleteElseDeactivateGroup; this method only guards the call with
        /// the privilege check.
        /// </summary>
        [OSGi] public DeleteOrDeactivateOrganizationResult DeleteElseDeactivateSecurityGroup(IDeleteOrDeactivateSecurityGroupArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            VerifyCurrentUserIsSecurityGroupAdministrator();
            return new SecurityGroupHandler().DeleteElseDeactivateGroup(args.SecurityGroupDocId);
        }

        [OSGi] public EsdhParty DeactivateSecurityGroup(DeactivateSecurityGroupArgs args)
        {
            Condition.Requires(args).IsNotNull();
            VerifyCurrentUserIsSecurityGroupAdministrator();
            return new SecurityGroupHandler().DeactivateGroup(args.SecurityGroupDocId);
        }

        [OSGi] public EsdhParty ReactivateSecurityGroup(ReactivateSecurityGroupArgs args)
        {
            Condition.Requires(args).IsNotNull();
            VerifyCurrentUserIsSecurityGroupAdministrator();
            return new SecurityGroupHandler().ReactivateGroup(args.SecurityGroupDocId);
        }

        [OSGi] public SecurityGroupImportResult ImportFromFile(ImportSecurityGroupsFromFileArgs args)
        {
            Condition.Requires(args).IsNotNull();
            // The import is wrapped by WrapInTransaction; the privilege check sits inside
            // RunImport, so with RunInTransaction set it runs inside the database transaction too.
            return WrapInTransaction(() => RunImport(args.File, args.DryRun, args.PrintSummaryToStdOut, args.DeactivateGroups), args.DryRun, args.RunInTransaction);
        }

        /// <summary>
        /// Bulk form of AddUserToSecurityGroup: the group lookup and trust-code read happen once,
        /// then each user id gets its own SaveMemberships call. An empty UserIds list still
        /// performs the lookups but saves nothing, and a repeated id is saved again.
        /// </summary>
        [OSGi] public void AddUsersToSecurityGroup(AddUsersToSecurityGroupArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.UserIds, "UserIds").IsNotNull();
            VerifyCurrentUserIsSecurityGroupAdministrator();

            // Group id maps to doc-search id and then to the party; each step throws
            // ValidationException when nothing is found, so the code below can rely on a non-null
            // party.
            int securityGroupDocSearchId = GetSecurityGroupDocSearchIdIfSecurityGroupExists(args.SecurityGroupId);
            EsdhParty securityGroupAsParty = GetSecurityGroupAsPartyIfExists(securityGroupDocSearchId);

            Logger.Debug("Adding the following users to security group '" + securityGroupAsParty.Name + "': " + string.Join(", ", args.UserIds));
            DataRow companiesTableOrganizationRow = new OrganizationAPI().Get(securityGroupAsParty.DocId);
            // The group's organization row holds GroupMemberTrustId, the trust code given to every
            // membership created here; an unknown id ends in ApplicationException.
            int trustCodeId = companiesTableOrganizationRow.Get<int>("GroupMemberTrustId");
            MembershipEsdhApi membershipApi = new MembershipEsdhApi();
            TrustCodeObject trustCode = membershipApi.GetTrustCodeById(trustCodeId)
                ?? throw new ApplicationException($"Unable to find trustcode for group-membership of group {securityGroupAsParty.Name} - trustId {trustCodeId} not found");

            foreach (int userId in args.UserIds)
            {
                // AuthorityId.Value requires the group party to carry an authority; a null value
                // throws InvalidOperationException before any membership is saved.
                var membership = membershipApi.MakeMembershipObject(userId, securityGroupAsParty.AuthorityId.Value, trustCode);
                // Each user is saved with a one-element list, so the save runs once per user
                // rather than once for the whole batch. The flags match the single-user path
                // below, except that no ControlledMembership is passed.
                membershipApi.SaveMemberships(userId, new List<MembershipObject> { membership }, overWriteExistingRoles: true, allowHistoricalChanges: false, suppressErrorMessages: true);
            }
        }       
        
        /// <summary>
        /// The three overloads unwrap different argument types into the same group id and user id.
        /// The mass-operation args supply the user as DocId, and only the delayed-action form
        /// forwards a ControlledMembership.
        /// </summary>
        [OSGi] public void AddUserToSecurityGroup(AddUserToSecurityGroupMassOperationArgs args) => AddUserToSecurityGroup(args.SecurityGroupId, args.DocId);
        [OSGi] public void AddUserToSecurityGroup(AddUserToSecurityGroupAndGetSecurityGroupsArgs args) => AddUserToSecurityGroup(args.SecurityGroupId, args.UserId);
        [OSGi] public void AddUserToSecurityGroup(DelayedActions.DelayedActionAddUserToSecurityGroupArgs args) => AddUserToSecurityGroup(args.Args.SecurityGroupId, 
                                                                                                                                         args.Args.DocId, 
                                                                                                                                         args.ControlledMembership);

        /// <summary>
        /// Same steps as the bulk method for one user, without a null check on its own inputs.
        /// controlledMembership is forwarded to SaveMemberships and is null for the direct-call
        /// overloads.
        /// </summary>
        public void AddUserToSecurityGroup(int securityGroupId, int userId, ControlledMembership controlledMembership = null)
        {
            VerifyCurrentUserIsSecurityGroupAdministrator();

            int securityGroupDocSearchId = GetSecurityGroupDocSearchIdIfSecurityGroupExists(securityGroupId);
            EsdhParty securityGroupAsParty = GetSecurityGroupAsPartyIfExists(securityGroupDocSearchId);

            Logger.Debug($"Adding the user with docId: '{userId}' to security group '{securityGroupAsParty.Name}'.");
            DataRow companiesTableOrganizationRow = new OrganizationAPI().Get(securityGroupAsParty.DocId);
            int trustCodeId = companiesTableOrganizationRow.Get<int>("GroupMemberTrustId");
            MembershipEsdhApi membershipApi = new MembershipEsdhApi();
            TrustCodeObject trustCode = membershipApi.GetTrustCodeById(trustCodeId)
                                        ?? throw new ApplicationException($"Unable to find trustcode for group-membership of group {securityGroupAsParty.Name} - trustId {trustCodeId} not found");
            var membership = membershipApi.MakeMembershipObject(userId, securityGroupAsParty.AuthorityId.Value, trustCode);

            membershipApi.SaveMemberships(userId, new List<MembershipObject> { membership }, overWriteExistingRoles: true, allowHistoricalChanges: false, suppressErrorMessages: true, controlledMembership: controlledMembership);
        }

        [OSGi] public void RemoveUserFromSecurityGroup(IRemoveUserFromSecurityGroupArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            VerifyCurrentUserIsSecurityGroupAdministrator();
            var membershipApi = new MembershipEsdhApi();
            var roleApi = new RolePrivilegeHandler();

            // The authority and trust code are both derived from the group id, and the membership
            // with that user, authority and trust-code triple is removed.
            int authorityId = AccessHandler.GetAuthorityIdForSecurityGroup(args.SecurityGroupId);
            TrustCodeObject trustCodeObj = membershipApi.GetTrustCodeForSecurityGroup(args.SecurityGroupId);

            membershipApi.RemoveMembership(args.UserId, authorityId, trustCodeObj.TrustCode, suppressErrorMessages: true);
            // Runs after the removal: the user's staff id is checked for access to the group
            // through a role privilege. If RolePrivilegeHandler still reports access, a
            // ValidationException naming the group is thrown.
            if (roleApi.EmployeeHaveAccessGroup(staffId: UserHandler.GetStaffId(args.UserId), groupId: args.SecurityGroupId))
                throw new ValidationException(_("The user can not be removed from security group {0} because the security group is associated with more than one role.", args.SecurityGroupName));
        }

        [OSGi] public SecurityGroupPropertiesDTO GetSecurityGroupPropertiesWithoutMembers(GetSecurityGroupPropertiesArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // Goes through GetSecurityGroupAsEsdhParty, so reading properties needs the
            // administrator privilege and a positive id.
            EsdhParty securityGroup = GetSecurityGroupAsEsdhParty(args.AccessGroupOrganizationId);
            // The party supplies name, authority, doc-search id, key and active flag, but the
            // group id itself comes from the organization row's accessGroupId; a missing row makes
            // this null and raises ValidationException.
            int? securityGroupId = GetGroupIdFromEsdhParty(securityGroup);
            if (!securityGroupId.HasValue) throw new ValidationException(_("Unable to load data for security group with id {0}", args.AccessGroupOrganizationId));
            SecurityGroupPropertiesDTO dto =
                new SecurityGroupPropertiesDTO()
                {
                    GroupId = securityGroupId.Value,
                    GroupName = securityGroup.OrganizationTitle,
                    AuthorityId = securityGroup.AuthorityId.Value,
                    AuthorityTitle = GetAuthorityTitle(securityGroup.AuthorityId.Value),
                    DocSearchId = securityGroup.DocSearchId,
                    SynchronizationKey = securityGroup.SynchronizationKey,
                    Active = securityGroup.PartyActive
                };
            return dto;
        }

        [OSGi] public SecurityGroupPropertiesDTO GetSecurityGroupProperties(GetSecurityGroupPropertiesArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            SecurityGroupPropertiesDTO dto = GetSecurityGroupPropertiesWithoutMembers(args);
            // Members are loaded with a one-element id list, reusing the batched member query.
            dto.GroupMembers = GetGroupMembers(dto.GroupId.AsSingleton());
            return dto;
        }

        [OSGi] public EsdhParty GetSecurityGroupAsEsdhParty(int accessGroupDocId)
        {
            Condition.Requires(accessGroupDocId, "accessGroupDocId").IsGreaterThan(0);

            // Reading demands the same privilege as writing but throws with its own message about
            // visibility.
            if (!CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator))
                throw new MissingPrivilegeException(_("Properties of a security group are only visible to a security group administrator."), missingPrivilege: RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator);

            return EsdhPartyHandler.GetSecurityGroupAsEsdhParty(accessGroupDocId, CurrentUserInfo) ?? throw new ValidationException(_("Unable to load data for security group with id {0}", accessGroupDocId));
        }

        [OSGi] public GetSecurityGroupsFromAuthorityResult GetSecurityGroupsForAuthority(GetSecurityGroupsFromAuthorityArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            var groups = GetAndPopulateSecurityGroups(new GetAndPopulateSecurityGroupsArgs(args.OrganizationId));

            return new GetSecurityGroupsFromAuthorityResult(groups);
        }

        [OSGi] 
        [OSGiIgnore]
        public static List<SecurityGroupsForAuthority> GetSecurityGroupsForAuthorities()
        {
            // Loads every authority with its groups, then fills the members of all groups in one
            // batched query rather than one query per authority.
            var authorities = new SecurityGroupHandler().GetSecurityGroupsForAuthorities().ToList();
            PopulateGroups(authorities.SelectMany(authority => authority.Groups));
            return authorities;
        }

        /// <summary>
        /// groups is enumerated more than once, for the ids inside GetGroupMembers and then in the
        /// loop, so it must yield the same DTO instances each time. The callers pass a list or a
        /// SelectMany over each authority's Groups.
        /// </summary>
        private static void PopulateGroups(IEnumerable<SecurityGroupDTO> groups)
        {
            IEnumerable<int> groupIds = groups.Select(group => group.GroupId);
            List<SecurityGroupMemberDTO> members = GetGroupMembers(groupIds);
            // A lookup returns an empty sequence for a missing key, so groups without members
            // simply get nothing added.
            var membersByGroup = members.ToLookup(member => member.GroupId);
            foreach (SecurityGroupDTO group in groups)
                group.Members.AddRange(membersByGroup[group.GroupId]);
        }

        [OSGi]
        public List<SecurityGroupDTO> GetAllSecurityGroupsForLoggedInUser() => new SecurityGroupHandler().GetAllSecurityGroupsForLoggedInUser();

        [OSGi]
        public List<SecurityGroupDTO> GetAvailableSecurityGroups() =>
            new SecurityGroupHandler().GetAvailableSecurityGroupsWithTrustCodes(CurrentUserInfo.StaffId);
        
        
        [OSGi]
        public List<SecurityGroupDTO> GetAndPopulateSecurityGroups(IGetAndPopulateSecurityGroupsArgs args)
        {
            Condition.Requires(args,"args").IsNotNull();
            Condition.Requires(args.AuthorityId,"AuthorityId").IsGreaterThan(0);

            // The null title applies no further filter from this caller.
            var securityGroups = new SecurityGroupHandler().GetSecurityGroupsForAuthority(args.AuthorityId, null);
            PopulateGroups(securityGroups);
            return securityGroups;
        }


        private T WrapInTransaction<T>(Func<T> func, bool dryRun, bool runInDBTransaction)
        {
            if (runInDBTransaction)
            {
                T result = default;
                // ExecuteInTransaction takes an action, so the result is captured in a local and
                // returned after the transaction call ends. dryRun is handed to the transaction
                // call.
                new DBHandler().ExecuteInTransaction(() => { result = func(); }, dryRun);
                return result;
            }
            else
            {
                // Outside a transaction nothing receives the dryRun flag, so a dry run is refused
                // here instead of running the import for real.
                if (dryRun)
                {
                    throw new ApplicationException($"Using dry-run requires a database-transaction controlled by the securitygroup-import");
                }
                return func();
            }
        }

        private SecurityGroupImportResult RunImport(string file, bool dryRun, bool printSummaryToStdOut, ImportSecurityGroupsFromFileArgs.DeactivateSecurityGroupsAction deactivateGroups)
        {
            // dryRun is only logged and passed to the summary here;
            // SecurityGroupImporter.ImportFromFile receives the file and deactivateGroups but no
            // dry-run flag.
            Logger.InfoFormat("Starting security group import{0} using file {1}", dryRun ? " (dry run)" : "", file);
            VerifyCurrentUserIsSecurityGroupAdministrator();
            SecurityGroupImporter importer = new SecurityGroupImporter();
            SecurityGroupImportResult result = importer.ImportFromFile(file, deactivateGroups);
            // The summary is printed after the import returns, so a failing import throws before
            // any summary is printed.
            importer.PrintSummary(file, result, dryRun, printSummaryToStdOut, deactivateGroups);
            return result;
        }

        private static EsdhParty GetSecurityGroupAsPartyIfExists(int securityGroupDocSearchId)
        {
            // Looks the group up by doc-search id, not by document id; a miss is logged as a
            // warning and then reported as a ValidationException.
            EsdhParty securityGroupAsParty = EsdhPartyHandler.GetSecurityGroupAsEsdhPartyFromSearchId(securityGroupDocSearchId);

            if (securityGroupAsParty == null)
            {
                Logger.Warn($"Unable to find security group with docSearchId: {securityGroupDocSearchId}");
                throw new ValidationException(_("Unable to find securitygroup with id {0}", securityGroupDocSearchId));
            }
            return securityGroupAsParty;
        }

        private static int GetSecurityGroupDocSearchIdIfSecurityGroupExists(int securityGroupId)
        {
            // Maps an access-group id to its doc-search id; no value means no such group.
            int? securityGroupDocSearchId = EsdhPartyHandler.GetDocSearchIdForAccessGroup(securityGroupId);

            if (! securityGroupDocSearchId.HasValue)
            {
                Logger.Warn($"Unable to find security group with GroupId: {securityGroupId}");
                throw new ValidationException(_("Unable to find securitygroup with id {0}", securityGroupId));
            }

            return securityGroupDocSearchId.Value;
        }

        private void VerifyCurrentUserIsSecurityGroupAdministrator()
        {
            bool isSecurityGroupAdmin = CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator);
            if (!isSecurityGroupAdmin)
            {
                string message = _("Only security group administrators can create or update security groups.");
                // MissingPrivilegeException carries the missing privilege alongside the localized
                // message, so a caller can tell which privilege was lacking.
                throw new MissingPrivilegeException(message, missingPrivilege: RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator);
            }
        }

        /// <summary>
        /// Immutable args for UpdateSecurityGroup; the constructor validates nothing, and the name
        /// is checked by the service.
        /// </summary>
        public class UpdateSecurityGroupArgs : IUpdateSecurityGroupArgs
        {
            public int SecurityGroupDocId { get; }
            public string Name { get; }
            public string SynchronizationKey { get; }

            public UpdateSecurityGroupArgs(int securityGroupDocId, string name, string synchronizationKey)
            {
                SecurityGroupDocId = securityGroupDocId;
                Name = name;
                SynchronizationKey = synchronizationKey;
            }
        }

        public class RemoveUserFromSecurityGroupArgs : IRemoveUserFromSecurityGroupArgs
        {
            public string SecurityGroupName { get; }
            public int SecurityGroupId { get; }
            public int UserId { get; }

            public RemoveUserFromSecurityGroupArgs(string securityGroupName, int securityGroupId, int userId)
            {
                // The name is required because RemoveUserFromSecurityGroup puts it in its refusal
                // message; the two ids are not checked.
                this.SecurityGroupName = securityGroupName ?? throw new ArgumentNullException(nameof(securityGroupName));
                this.SecurityGroupId = securityGroupId;
                this.UserId = userId;
            }
        }

        /// <summary>
        /// Minimal args used by GetSecurityGroupsForAuthority; the positive-id rule is enforced in
        /// GetAndPopulateSecurityGroups.
        /// </summary>
        public class GetAndPopulateSecurityGroupsArgs : IGetAndPopulateSecurityGroupsArgs
        {
            public GetAndPopulateSecurityGroupsArgs(int authorityId) => AuthorityId = authorityId;
            public int AuthorityId { get; }
        }

        private void VerifyIsAuthorityId(int authorityId)
        {
            // Looks the id up in the party registry with the current user's rights; a missing
            // party or a party that is not an authority fails validation.
            EsdhParty authority = EsdhPartyHandler.GetPartyFromPartyRegistry(authorityId, null, CurrentUserInfo);

            if (authority == null || !authority.IsAuthority)
                throw new ValidationException($"Unable to find authority with id {authorityId}");
        }

        private int? GetGroupIdFromEsdhParty(EsdhParty accessGroupEsdhParty)
        {
            var organizationApi = new OrganizationAPI();
            // DocId.Value throws if the party has no document id. Otherwise the organization row
            // for that document yields accessGroupId, or null when no row exists.
            DataRow company = organizationApi.Get(accessGroupEsdhParty.DocId.Value);
            return company == null ? (int?)null : ((int)company["accessGroupId"]);
        }

        private string GetAuthorityTitle(int authorityId)
        {
            var organizationApi = new OrganizationAPI();
            // Returns docTitle from the authority's organization row, or null when no row exists.
            DataRow authority = organizationApi.Get(authorityId);
            if (authority != null) return (string)authority["docTitle"];
            else return null;
        }

        private static List<SecurityGroupMemberDTO> GetGroupMembers(IEnumerable<int> groupIds)
        {
            // Empty input returns an empty list without a database call.
            if (groupIds.None()) return new List<SecurityGroupMemberDTO>();

            // The parameter name is held in one variable so the SQL text and AddWithValue below
            // use exactly the same name.
            string idListBadCasedBecausePrevSqlWasAlsoBadCased = "groupIdsAsXML";
            // Ids go in as one XML parameter shredded by nodes('/List/Value'), so any number of
            // groups costs one query. Only memberships with StartDate <= now < EndDate count,
            // taking now from the database clock. DISTINCT applies to the whole select list, not
            // just the title, so joining RolePrivilege can repeat a membership row only when its
            // selected columns differ, and identical rows are merged.
            string sql = $@"select distinct([User].docTitle) title, [User].id userId, membership.id membershipId, GroupId groupId, TrustCode.trustCode trustCode
                       from Membership 
                       join TrustCode on TrustCode.TrustCode = Membership.TrustCode
                       join [User] on [User].StaffId = Membership.StaffId
                       JOIN [RolePrivilege] ON [RolePrivilege].trustId = TrustCode.Id
                      where Membership.StartDate <= GETDATE() and GETDATE() < Membership.EndDate
                        and GroupId IN (SELECT T.C.value('@id', 'Int') id FROM @{idListBadCasedBecausePrevSqlWasAlsoBadCased}.nodes('/List/Value') T(C))
                      order by docTitle";
            var dbHandler = new DBHandler();
            var command = dbHandler.BuildCommand(sql);
            command.Parameters.AddWithValue($"@{idListBadCasedBecausePrevSqlWasAlsoBadCased}", PrivaVia.Database.Utility.BuildIdListXmlParameter(groupIds));
            List<SecurityGroupMemberDTO> result = new List<SecurityGroupMemberDTO>();
            // Rows arrive ordered by user title, and that order carries into the per-group member
            // lists.
            foreach (DataRow row in dbHandler.SqlQuery(command).Tables[0].Rows)
            {
                // The casts expect non-null int and string columns; a NULL value would throw
                // InvalidCastException.
                var member = new SecurityGroupMemberDTO((int) row["groupId"], (int) row["userId"], (int) row["membershipId"], (string) row["title"]);
                member.TrustCode = (int) row["trustCode"];
                result.Add(member);
            }
            return result;
        }
    }
}
