/*
 * Role counterpart of the privilege remover: the same base flow, with the
 * RemoveAdministratorControlForRoles type and role-specific texts.
 */
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;

internal class RoleAdministratorControlRemover(IAdministrationControlHandler handler) : AdministratorControlRemover<DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs>(handler)
{
    protected override DelayedActionType DelayedActionType => DelayedActionType.RemoveAdministratorControlForRoles;

    /// <summary>
    /// The current user, args.Ids and args.ConfirmedIds are stored in the arguments that
    /// SaveDelayedAction serializes.
    /// </summary>
    protected override DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs CreatedDelayedActionRemoveActionArgs(IRemoveAdministratorApprovalTemplateForIdsArgs args)
    {
        return new DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs(CurrentUserInformation, args.Ids, args.ConfirmedIds);
    }

    /// <summary>
    /// The caption's {0} is the role name; in the message, {0} is the admin user, {1} the current
    /// template and {2} the role.
    /// </summary>
    protected override string SingleSelectRemoveCaption => "Remove requirement for administrator approval from role {0}";
    protected override string SingleSelectRemoveMessage => "The administrator {0} will remove the approval template {1} from the role {2}. If the approval template is removed, granting users this role in a unit will no longer require administrator approval.";

    protected override string MultiSelectRemoveCaption => "Remove requirement for administrator approval from roles";
    /// <summary>
    /// {0} is the admin user and {1} the role names joined by ', '.
    /// </summary>
    protected override string MultiSelectRemoveMessage => "The administrator {0} will remove approval templates from the roles: {1}. If the approval template is removed, granting users these roles in units will no longer require administrator approval.";
}
