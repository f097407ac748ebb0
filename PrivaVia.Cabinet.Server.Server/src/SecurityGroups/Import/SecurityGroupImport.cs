/*
 * Imports security groups from a parsed import definition, one authority at a time. RunImport
 * resolves each authority by its synchronization key. It then imports that authority's groups
 * under an impersonated user whose authority and organization ids are set to that authority. Each
 * group is looked up by sync key and is then created, or renamed and reactivated, and its role
 * type (trust code) is aligned with the file when the definition gives one. The access-group ids
 * touched for each authority drive HandleDeactivation, every change is recorded in one shared
 * result builder that RunImport returns, and a console progress bar counts groups when output is
 * not redirected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Import.Spec;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.SecurityGroups;
using static PrivaVia.Product.F2.Common.SecurityGroups.ImportSecurityGroupsFromFileArgs;
using PrivaVia.Product.F2.Common.TrustCode;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import;


class SecurityGroupImport
{
    private readonly SecurityGroupHandler securityGroupHandler;
    private readonly MembershipEsdhApi membershipEsdhApi;
    private readonly SecurityGroupsImportDefinition importData;
    private readonly DeactivateSecurityGroupsAction deactivateAction;
    private readonly ConsoleProgressDisplay progress;
    private readonly SecurityGroupImportResultBuilder resultBuilder;
        
    private static readonly ILog logger = LogManager.GetLogger(typeof (SecurityGroupImport));

    private IEsdhOrganizationHandler EsdhOrganizationHandler =>
        ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

    private EsdhUserInfo CurrentUser =>
        ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

    public SecurityGroupImport(SecurityGroupsImportDefinition importData, DeactivateSecurityGroupsAction deactivateAction)
    {
        this.importData = importData;
        this.deactivateAction = deactivateAction;
        securityGroupHandler = new SecurityGroupHandler();
        // Created once with the user who is current during construction, before RunImport starts
        // any impersonation.
        membershipEsdhApi = new MembershipEsdhApi(CurrentUser);
        // Null when output is redirected, which is why every use goes through the null-conditional
        // operator.
        progress = SetupProgressBar();
        resultBuilder = new SecurityGroupImportResultBuilder();
    }

    bool UseProgressBar => !Console.IsOutputRedirected;

    private ConsoleProgressDisplay SetupProgressBar()
    {
        if (!UseProgressBar)
            return null;

        var title = "Importing security groups";
        // The total counts groups across all authorities to match one ItemHandled call per
        // imported group; for example, authorities with 3 and 4 groups give 7.
        var total = importData.Authorities.Sum(a => a.Groups.Count);

        return new ConsoleProgressDisplay(title, total);
    }

    public SecurityGroupImportResult RunImport()
    {
        // Authorities are handled in file order; an exception from resolving or importing one
        // stops the loop, so later authorities are not touched and no result is returned.
        foreach (var groupsForAuth in importData.Authorities)
        {
            var authority = ResolveAuthorityReference(groupsForAuth.Authority);

            // The group work runs inside the impersonation, so lookups and changes happen with the
            // authority's id as the user's authority and organization.
            Session.Impersonate(
                GetCurrentUserWithAuthority(authority.DocId!.Value),
                () => ImportGroupsForAuthority(groupsForAuth, authority)
            );
        }

        return resultBuilder.ToResult();
    }

    private void ImportGroupsForAuthority(SecurityGroupsForAuthorityDefinition groupsForAuthority,
        EsdhParty authority)
    {
        // Holds access-group ids, the same kind of id that DeactivateExtraGroupsInAuthority
        // compares against, so the sets stay comparable.
        var createdOrUpdatedGroupIds = new HashSet<int>();
        foreach (var group in groupsForAuthority.Groups)
        {
            var groupId = ImportGroup(group, authority.DocId!.Value);
            createdOrUpdatedGroupIds.Add(groupId);
        }

        // Runs only after every group of this authority is imported, so all groups listed in the
        // file are already in the set and are spared.
        HandleDeactivation(authority, createdOrUpdatedGroupIds);
    }

    private EsdhUserInfo GetCurrentUserWithAuthority(int authorityId)
    {
        // Starts from the current user and overrides both the authority id and the organization id
        // with the authority's id.
        return new EsdhUserInfo(CurrentUser)
        {
            AuthorityId = authorityId,
            OrganizationId = authorityId
        };
    }

    private EsdhParty ResolveAuthorityReference(AuthorityDefinition authority)
    {
        // find authority
        logger.Debug("Resolving authority reference from syncKey: " + authority.SynchronizationKey);

        // A blank key and a key that is not an authority are validation errors, but an id that
        // resolves and then cannot be loaded raises an ApplicationException.
        if (string.IsNullOrWhiteSpace(authority.SynchronizationKey))
            throw new ValidationException("Empty SynchronizationKey for authority. " +
                                          "The authority to import groups into must be specified - please set a value in the <SynchronizationKey> element.");

        var authorityOrganizationId = EsdhOrganizationHandler.GetDocIdBySyncKey(authority.SynchronizationKey);
        if (authorityOrganizationId == null)
            throw new ValidationException("Authority with synchronization-key '" + authority.SynchronizationKey +
                                          "' not found.");
        var authorityParty = EsdhPartyHandler.GetOrganizationAsEsdhParty(authorityOrganizationId.Value, CurrentUser, true);
        if (authorityParty == null)
            throw new ApplicationException($"Unable to find organization by id: {authorityOrganizationId}");
        if (!authorityParty.IsAuthority)
            throw new ValidationException("The synchronizationkey '" + authority.SynchronizationKey +
                                          "' does not refer to an authority.");
        logger.Debug(
            $"Sync-key {authority.SynchronizationKey} resolved as organizationId {authorityOrganizationId.Value}");
        return authorityParty;
    }

    private int ImportGroup(GroupDefinition group, int authorityId)
    {
        var securityGroupId = CreateOrUpdateGroup(group, authorityId);

        // Runs for new groups too: creation only passes the role type's sync key, so name and
        // active state are aligned here.
        if (group.RoleType != null)
            UpdateTrustCodeForSecurityGroup(group.Name, securityGroupId, group.RoleType);

        // Advanced only after the group and its role type are handled; a thrown error leaves the
        // bar short.
        progress?.ItemHandled();
        return securityGroupId;
    }

    private int CreateOrUpdateGroup(GroupDefinition group, int authorityId)
    {
        logger.Debug("Looking for security group with sync-key '" + group.SynchronizationKey + "'");

        if (string.IsNullOrWhiteSpace(group.SynchronizationKey))
            throw new ValidationException("Empty SynchronizationKey for group. " +
                                          "Please set a value in the <SynchronizationKey> element.");

        // The lookup is by sync key alone, not scoped to the authority, which is why
        // UpdateExistingGroup checks the authority afterwards.
        var securityGroup = securityGroupHandler.GetSecurityGroupBySyncKey(group.SynchronizationKey);

        return securityGroup == null
            ? CreateNewGroup(group, authorityId)
            : UpdateExistingGroup(securityGroup, group, authorityId);
    }

    private int CreateNewGroup(GroupDefinition group, int authorityId)
    {
        logger.Debug("Group with sync-key '" + group.SynchronizationKey + "' not found - creating it");
        // Returns both the group's document id, which is recorded, and its access-group id, which
        // is returned so that it matches UpdateExistingGroup's return value.
        var result = securityGroupHandler.CreateSecurityGroup(
            group.Name,
            authorityId,
            group.SynchronizationKey,
            group.RoleType?.SynchronizationKey,
            null,
            false
        );

        resultBuilder.AddNewGroup(result.GroupDocId);
        // The trust id from creation is always recorded as a new role type.
        resultBuilder.AddNewRoleType(result.TrustId);
        return result.AccessGroupId;
    }

    private int UpdateExistingGroup(EsdhParty existingGroup, GroupDefinition group, int authorityId)
    {
        logger.Debug("Group with sync-key '" + group.SynchronizationKey + "' found");

        int securityGroupId;

        // A sync key found under another authority is rejected, because the import cannot move
        // groups between authorities.
        if (existingGroup.AuthorityId != authorityId)
        {
            throw new ValidationException(
                $"The securitygroup with sync-key '{group.SynchronizationKey}' exists in authority with id {existingGroup.AuthorityId!.Value}. The input-file lists it under the authority with id {authorityId}. A security group cannot be moved to another authority.");
        }

        // Converts the group's document id to its access-group id so that the deactivation set
        // gets the same kind of id as for new groups.
        securityGroupId = AccessHandler.GetAccessGroupIdFromOrganizationId(existingGroup.DocId!.Value)!.Value;

        if (existingGroup.Name != group.Name)
        {
            logger.Debug(
                $"Changing name of group from '{existingGroup.Name}' to '{group.Name}'");
            existingGroup.Name = group.Name;
            EsdhOrganizationHandler.Update(existingGroup, CurrentUser);
            resultBuilder.AddUpdatedGroup(existingGroup.DocId!.Value);
        }

        // An inactive group listed in the file is brought back, even when its name is unchanged.
        if (!existingGroup.PartyActive)
        {
            securityGroupHandler.ReactivateGroup(existingGroup.DocId!.Value);
            resultBuilder.AddUpdatedGroup(existingGroup.DocId!.Value);
        }

        return securityGroupId;
    }

    private void UpdateTrustCodeForSecurityGroup(string groupName, int groupId,
        RoleTypeDefinition roleTypeDefinition)
    {
        var trustCodeForGroup = membershipEsdhApi.GetTrustCodeForSecurityGroup(groupId);
        UpdateTrustCodeForGroup(groupName, trustCodeForGroup, roleTypeDefinition);
    }

    private int UpdateTrustCodeForGroup(string groupName, TrustCodeObject trustCodeForGroup, RoleTypeDefinition roleTypeDefinition)
    {
        logger.Debug(
            $"Updating role type with id {trustCodeForGroup.Id} (sync-key {trustCodeForGroup.SynchronizationKey}) to match values specified in import file");
            
        // A Name element that is present but blank is an error, while an absent Name (null) keeps
        // the trust code's existing name.
        if (roleTypeDefinition.Name != null && string.IsNullOrWhiteSpace(roleTypeDefinition.Name)) 
             throw new ValidationException("Empty Name for role type. Please set a value in the <Name> element, or remove the <Name> element.");    
        string roleTypeName = roleTypeDefinition.Name ?? trustCodeForGroup.TrustName;

        bool updateSyncKey = AllowTrustCodeSyncKeyUpdate(groupName, trustCodeForGroup, roleTypeDefinition);
        // The file's key is used only if the file gives one and no other trust code holds it;
        // otherwise the stored key stays.
        var roleTypeSynchronizationKey = updateSyncKey && roleTypeDefinition.SynchronizationKey != null
            ? roleTypeDefinition.SynchronizationKey
            : trustCodeForGroup.SynchronizationKey;

        var sameTrustName = trustCodeForGroup.TrustName == roleTypeName;
        var sameSynchronizationKey = trustCodeForGroup.SynchronizationKey == roleTypeSynchronizationKey;
        var sameActiveState = trustCodeForGroup.TrustActive;
        // An inactive trust code always counts as changed; for example, the same name and key but
        // TrustActive false still leads to an update that sets it active.
        var needsUpdating = !sameTrustName || !sameSynchronizationKey || !sameActiveState;
            
        if (needsUpdating)
        {
            // update the trustcode to match input file
            logger.Debug(
                $"Updating role type - name = '{roleTypeName}', id = '{trustCodeForGroup.Id}' and make sure it is active");
            // The description is carried over unchanged, since the file does not supply one.
            membershipEsdhApi.UpdateTrustCode(new UpdateTrustCodeDTO
            {
                Id = trustCodeForGroup.Id,
                TrustName = roleTypeName,
                TrustDescription = trustCodeForGroup.TrustDescription,
                SynchronizationKey = roleTypeSynchronizationKey,
                TrustActive = true
            });
            resultBuilder.AddUpdatedRoleType(trustCodeForGroup.Id);
        }

        return trustCodeForGroup.Id;
    }

    /// <summary>
    /// Returns false only when the file's key already belongs to a different trust code; the clash
    /// is logged, not thrown, so the import continues with the old key.
    /// </summary>
    private bool AllowTrustCodeSyncKeyUpdate(string groupName, TrustCodeObject trustCodeForGroup, RoleTypeDefinition roleType)
    {
        if (string.IsNullOrEmpty(roleType.SynchronizationKey))
            return true;

        var existingTrustcode = membershipEsdhApi.TryGetTrustCodeBySyncKey(roleType.SynchronizationKey);
        if (existingTrustcode == null)
            return true;

        if (existingTrustcode.Id != trustCodeForGroup.Id)
        {
            logger.Error(
                $"Error when updating security group '{groupName}'. The synckronization key '{roleType.SynchronizationKey}' cannot be applied to the role type '{trustCodeForGroup.TrustName}' (Id={trustCodeForGroup.Id}) because it is already in use for the role type '{existingTrustcode.TrustName}' (Id={existingTrustcode.Id}). The synckronization key for the role type '{trustCodeForGroup.TrustName}' is not changed.");
            return false;
        }

        // The key already belongs to this same trust code, so applying it changes nothing.
        return true; // self reference - allow
    }

    void HandleDeactivation(EsdhParty authority, HashSet<int> createdOrUpdatedGroupIds)
    {
        // Only GroupsWithSyncKey deactivates anything, None just logs, and any other value throws.
        switch (deactivateAction)
        {
            case DeactivateSecurityGroupsAction.GroupsWithSyncKey:
                DeactivateExtraGroupsInAuthority(authority, createdOrUpdatedGroupIds);
                break;
            case DeactivateSecurityGroupsAction.None:
                logger.Debug(
                    "Existing groups not mentioned in the import file will not be deactivated");
                break;
            default:
                throw new NotImplementedException();
        }
    }

    private void DeactivateExtraGroupsInAuthority(EsdhParty authority, HashSet<int> createdOrUpdatedGroupIds)
    {
        logger.Debug(
            "Deactivating any existing groups with sync-key not mentioned in the import-file for authority " +
            authority.DisplayTitle);
        var groups = securityGroupHandler.GetSecurityGroupsForAuthority(authority.DocId!.Value, null, true, true);
        // Removes the ids imported from the file; for example, access groups 10, 11 and 12 with 10
        // and 12 in the file leave 11 to deactivate.
        var ids = groups.Select((g) => g.GroupId).Except(createdOrUpdatedGroupIds).AsEnumerable();
        logger.Debug($"Found {ids.Count()} group(s) to deactivate");
        foreach (var groupAccessId in ids)
        {
            // The query yields access-group ids, but deactivation and the result use the group's
            // document id, so each id is converted first.
            var groupId = AccessHandler.GetSecurityGroupDocId(groupAccessId)!.Value;
            securityGroupHandler.DeactivateGroup(groupId);
            resultBuilder.AddDeactivatedGroup(groupId);
        }
    }
}
