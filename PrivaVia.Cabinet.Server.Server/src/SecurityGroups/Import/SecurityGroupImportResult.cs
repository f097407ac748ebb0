/*
 * Records which groups and role types an import created, updated or deactivated, and reports them
 * to the caller. While the import runs, the builder collects ids in sets, so repeated additions
 * are ignored. ToResult then resolves each id to its name and synchronization key by looking it
 * up. An id recorded as both new and updated is reported only as new.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import;

/// <summary>
/// Each constructor argument is copied into a list once, so any lazy lookups passed in run during
/// construction.
/// </summary>
public class SecurityGroupImportResult {
    public List<GroupInfo> NewGroups { get; }
    public List<GroupInfo> UpdatedGroups { get; }
    public List<GroupInfo> DeactivatedGroups { get; }
    public List<RoleTypeInfo> NewRoleTypes { get; }
    public List<RoleTypeInfo> UpdatedRoleTypes { get; }
    
    public SecurityGroupImportResult(IEnumerable<GroupInfo> newGroups, 
        IEnumerable<GroupInfo> updatedGroups, 
        IEnumerable<GroupInfo> deactivatedGroups,
        IEnumerable<RoleTypeInfo> newRoleTypes, 
        IEnumerable<RoleTypeInfo> updatedRoleTypes) {
        NewGroups = newGroups.ToList();
        UpdatedGroups = updatedGroups.ToList();
        DeactivatedGroups = deactivatedGroups.ToList();
        NewRoleTypes = newRoleTypes.ToList();
        UpdatedRoleTypes = updatedRoleTypes.ToList();
    }
    
    /// <summary>
    /// DocId is the group's document id, while GroupId is the access group id the builder derives
    /// from it.
    /// </summary>
    public class GroupInfo {
        public string SynchronizationKey { get; }
        public string Name { get; }
        public int DocId { get; }
        public int GroupId { get; }

        
        public GroupInfo(string synchronizationKey, string name, int docId, int groupId) {
            SynchronizationKey = synchronizationKey;
            Name = name;
            DocId = docId;
            GroupId = groupId;
        }
    }
    
    public class RoleTypeInfo {
        public int TrustId { get; }
        public string Name { get; }
        public string SynchronizationKey { get; }

        public RoleTypeInfo(int trustId, string name, string synchronizationKey) {
            TrustId = trustId;
            Name = name;
            SynchronizationKey = synchronizationKey;
        }
    }
}

internal class SecurityGroupImportResultBuilder {
    /// <summary>
    /// A single instance per builder serves every role type lookup.
    /// </summary>
    private MembershipEsdhApi membershipEsdhApi = new();
    
    /// <summary>
    /// Resolved from the container on each access, so each lookup uses the current user at the time
    /// ToResult runs.
    /// </summary>
    private EsdhUserInfo CurrentUser =>
        ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

    private HashSet<int> NewGroups { get; } = new();
    public HashSet<int> UpdatedGroups { get; } = new();
    public HashSet<int> DeactivatedGroups { get; } = new();
    public HashSet<int> NewRoleTypes { get; } = new();
    public HashSet<int> UpdatedRoleTypes { get; } = new();

    public void AddNewGroup(int groupDocId) => NewGroups.Add(groupDocId);
    public void AddUpdatedGroup(int groupDocId) => UpdatedGroups.Add(groupDocId);
    public void AddDeactivatedGroup(int groupDocId) => DeactivatedGroups.Add(groupDocId);
    public void AddNewRoleType(int trustId) => NewRoleTypes.Add(trustId);
    public void AddUpdatedRoleType(int trustId) => UpdatedRoleTypes.Add(trustId);
    
    /// <summary>
    /// Example: after AddNewGroup(5), AddUpdatedGroup(5) and AddUpdatedGroup(7), the result lists 5
    /// as new and only 7 as updated. Deactivated ids are not filtered against new ids. Order
    /// follows set enumeration, which is not guaranteed.
    /// </summary>
    public SecurityGroupImportResult ToResult() {
        return new SecurityGroupImportResult(NewGroups.Select(GetGroupInfo),
            UpdatedGroups.Except(NewGroups).Select(GetGroupInfo),
            DeactivatedGroups.Select(GetGroupInfo),
            NewRoleTypes.Select(GetRoleTypeInfo),
            UpdatedRoleTypes.Except(NewRoleTypes).Select(GetRoleTypeInfo));
    }

    private SecurityGroupImportResult.GroupInfo GetGroupInfo(int groupDocId) {
        var group = EsdhPartyHandler.GetSecurityGroupAsEsdhParty(groupDocId, CurrentUser);
        // Every recorded group must map to an access group, because a null id makes .Value throw
        // InvalidOperationException.
        var groupId = AccessHandler.GetAccessGroupIdFromOrganizationId(groupDocId)!.Value;
        return new SecurityGroupImportResult.GroupInfo(group.SynchronizationKey, group.Name, groupDocId, groupId);
    }

    private SecurityGroupImportResult.RoleTypeInfo GetRoleTypeInfo(int trustId) {
        var roleType = membershipEsdhApi.GetTrustCodeById(trustId);
        return new SecurityGroupImportResult.RoleTypeInfo(trustId, roleType.TrustName, roleType.SynchronizationKey);
    }
} 
