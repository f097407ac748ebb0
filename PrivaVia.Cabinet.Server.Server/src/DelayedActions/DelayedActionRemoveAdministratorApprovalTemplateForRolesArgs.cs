/*
 * Arguments for removing administrator approval templates from roles. After approval, the
 * RemoveAdministratorControlForRoles case calls DelayedRemoveAdministratorApprovalTemplateForRole
 * with them as the requesting user.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs : DelayedActionArgs, IRemoveAdministratorApprovalTemplateForIdsArgs
{
    public List<int> Ids { get; set; } = new List<int>();
    public List<int> ConfirmedIds { get; set; } = new List<int>();
    public bool StartApprovalWithInactiveConfirmed { get; set; }

    public DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs()
    {
    }
    /// <summary>
    /// Only the parameterless constructor keeps the empty lists from the initializers. Here, a null
    /// ids or confirmedIds leaves that property null.
    /// </summary>
    public DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs(ICurrentUserInformation userInfo, List<int> ids, List<int> confirmedIds) : base(userInfo)
    {
        Ids = ids;
        ConfirmedIds = confirmedIds;
    }
}
