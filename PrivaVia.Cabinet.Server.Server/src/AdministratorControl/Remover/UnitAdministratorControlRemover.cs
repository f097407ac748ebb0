/*
 * Unit counterpart of the remover base class, using the RemoveAdministratorControlForUnits type
 * and the generic id-based delayed-action arguments.
 */
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;

internal class UnitAdministratorControlRemover(IAdministrationControlHandler handler) : AdministratorControlRemover<DelayedActionRemoveAdministratorApprovalTemplateForIds>(handler)
{
    protected override DelayedActionType DelayedActionType => DelayedActionType.RemoveAdministratorControlForUnits;

    /// <summary>
    /// Carries the current user, args.Ids and args.ConfirmedIds into the serialized delayed action.
    /// </summary>
    protected override DelayedActionRemoveAdministratorApprovalTemplateForIds CreatedDelayedActionRemoveActionArgs(IRemoveAdministratorApprovalTemplateForIdsArgs args) => new DelayedActionRemoveAdministratorApprovalTemplateForIds(CurrentUserInformation, args.Ids, args.ConfirmedIds);

    protected override string SingleSelectRemoveCaption => "Remove requirement for administrator approval from unit {0}";
    /// <summary>
    /// {0} is the admin user, {1} the unit's current template name, shown in quotes, and {2} the
    /// unit name; the caption's {0} is also the unit name.
    /// </summary>
    protected override string SingleSelectRemoveMessage => "The administrator {0} will remove the approval template '{1}' from the unit {2}. If the approval template is removed, granting users a role in this unit will no longer require administrator authentication.";

    protected override string MultiSelectRemoveCaption => "Remove admin approval requirement from units";
    /// <summary>
    /// The multi-item caption takes no arguments; {1} in the message lists the unit names joined by
    /// ', '.
    /// </summary>
    protected override string MultiSelectRemoveMessage => "The administrator {0} will remove the approval templates from the units: {1}. If the approval templates are removed, granting users roles in these units will no longer require administrator approval.";
}
