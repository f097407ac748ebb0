/*
 * Removes administrator-approval templates from privileges. It supplies the DelayedActionType, the
 * delayed-action arguments built from the current user, args.Ids and args.ConfirmedIds, and the
 * texts that the base class formats.
 */
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;

internal class PrivilegeAdministratorControlRemover(IAdministrationControlHandler handler) : AdministratorControlRemover<DelayedActionRemoveAdministratorApprovalTemplateForPrivilegeArgs>(handler)
{
    protected override DelayedActionType DelayedActionType => DelayedActionType.RemoveAdministratorControlForPrivileges;

    protected override DelayedActionRemoveAdministratorApprovalTemplateForPrivilegeArgs CreatedDelayedActionRemoveActionArgs(IRemoveAdministratorApprovalTemplateForIdsArgs args)
    {
        return new DelayedActionRemoveAdministratorApprovalTemplateForPrivilegeArgs(CurrentUserInformation, args.Ids, args.ConfirmedIds);
    }

    /// <summary>
    /// In the single-item texts, {0} in the caption and {2} in the message take the privilege name;
    /// in the message, {0} is the admin user name and {1} the current template name.
    /// </summary>
    protected override string SingleSelectRemoveCaption => "Remove requirement for administrator approval from privilege {0}";
    protected override string SingleSelectRemoveMessage => "The administrator {0} will remove the approval template {1} from the privilege {2}. If the approval template is removed, adding this privilege to a role will no longer require administrator approval.";

    protected override string MultiSelectRemoveCaption => "Remove requirement for administrator approval from privileges";
    /// <summary>
    /// {0} is the admin user name and {1} the privilege names joined by ', '.
    /// </summary>
    protected override string MultiSelectRemoveMessage => "The administrator {0} will remove the approval templates from the privileges: {1}. If the approval template is removed, adding these privileges to roles will no longer require administrator approval.";
}
