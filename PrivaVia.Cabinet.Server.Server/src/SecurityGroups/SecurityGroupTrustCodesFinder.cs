/*
 * Finds the trust codes a security group grants archive access to, by matching the group's
 * archive-access role privileges against active trust codes outside the security-group member
 * category. Both sources load lazily, once per finder instance on the first GetTrustCodes call,
 * and are reused for every later group.
 */
namespace PrivaVia.Cabinet.Server.Server.SecurityGroups;

using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.SecurityGroups;
using PrivaVia.Product.F2.Common;

using Impersonation;

using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common.Members;

internal sealed class SecurityGroupTrustCodesFinder
{
  private Lazy<ILookup<int?, int>> TrustIdsOfArchiveAccessRolePrivilegesByGroupId { get; } =
    new(() => new RolePrivilegeHandler()
                  .ReadByPrivilegeType(RolePrivilege.PrivilegeTypeType.ArchiveAccess).ToLookup(rp => rp.GroupId, rp => rp.TrustId));

  private Lazy<List<TrustCodeObject>> AllActiveNonSecurityGroupMemberTrustCodes { get; } =
    new(() => new MembershipEsdhApi()
      .GetTrustCodes(true).Where(tc => !tc.IsSecurityGroupMemberCategory).ToList());

  public List<int> GetTrustCodes(SecurityGroupDTO group)
  {
    // The lookup indexer yields an empty sequence for an unknown group id, so such a group gets an
    // empty list.
    var trustIdsOfRolePrivilegesForGroup = TrustIdsOfArchiveAccessRolePrivilegesByGroupId.Value[group.GroupId].ToHashSet();
    var trustCodes = AllActiveNonSecurityGroupMemberTrustCodes.Value
                                                              .Where(tc => trustIdsOfRolePrivilegesForGroup.Contains(tc.Id))
                                                              .Select(tc => tc.TrustCode).ToList();
    return trustCodes;
  }
}
