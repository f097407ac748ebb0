/*
 * Carries the RolePrivilege to create after approval, with the requesting user. ExecuteAction
 * hands it to a RolePrivilegeHandler built from the impersonated user info.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionCreateRolePrivilegeArgs : DelayedActionArgs
{
    public RolePrivilege Privilege { get; set; }

    public DelayedActionCreateRolePrivilegeArgs()
    {
    }

    public DelayedActionCreateRolePrivilegeArgs(ICurrentUserInformation currentUserInformation, RolePrivilege privilege) : base(currentUserInformation)
    {
        Privilege = privilege;
    }
}
