/*
 * Runs a stored delayed action once its approval is accepted. ExecuteAction switches on the
 * DelayedActionType and picks the argument class recorded for that type. It then hands the stored
 * text to one of two GenericExecuteAction overloads. Each overload rebuilds the argument object
 * with XmlSerializerSingleton and runs the matching service call inside Session.Impersonate, using
 * the user and organization ids captured in DelayedActionArgs, so the work is done as the user who
 * created the action.
 */
using System;
using System.IO;
using PrivaVia.Cabinet.Server.Server.AdministratorControl;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

internal static class DelayedActionTypeExensions
{
    /// <summary>
    /// This extension method maps a DelayedActionType into actual code to be executed once the approval was accepted.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="jsonArgs"></param>
    /// <exception cref="NotImplementedException">You are most likely trying to add a new DelayedActionType. 
    /// Please also add its implementation to this method so that the delayed action can actually be executed.</exception>
    internal static void ExecuteAction(this DelayedActionType action, string jsonArgs)
    {
        // Each case must name the argument class that was serialized for that action type, because
        // the text is read back as exactly that class. A DelayedActionType without a case here
        // falls to the default branch.
        switch (action)
        {
            case DelayedActionType.UpdateUser:
                GenericExecuteAction<DelayedActionUpdateUserArgs>(jsonArgs,
                    args => UserHandler.DelayedUpdateUser(args));
                break;
            case DelayedActionType.CreateUser:
                GenericExecuteAction<DelayedActionCreateUserArgs>(jsonArgs,
                    args => UserHandler.DelayedActionCreateUser(args));
                break;
            // Only this case uses the overload whose delegate also receives the impersonated user
            // info, which it passes into the RolePrivilegeHandler constructor.
            case DelayedActionType.CreateRolePrivilege:
                GenericExecuteAction<DelayedActionCreateRolePrivilegeArgs>(jsonArgs,
                    (args, uinf) => new RolePrivilegeHandler(uinf).Create(args.Privilege, false, args.Privilege, false, null, false));
                break;
            case DelayedActionType.CreateSecurityGroup:
                GenericExecuteAction<DelayedActionCreateSecurityGroupArgs>(jsonArgs,
                    args => new SecurityGroupService().DelayedCreateSecurityGroup(args));
                break;
            case DelayedActionType.SetAdministratorControl:
                GenericExecuteAction<DelayedActionSetAdministratorControlArgs>(jsonArgs,
                    args => new AdministratorControlService().DelayedSetAdministratorControlApprovalProcess(args));
                break;
            case DelayedActionType.AddAndRemoveMemberships:
                GenericExecuteAction<DelayedActionAddRoleArgs>(jsonArgs,
                    args => new MembershipService().AddAndRemoveMembership(args));
                break;
            case DelayedActionType.AddUsersToSecurityGroup:
                GenericExecuteAction<DelayedActionAddUserToSecurityGroupArgs>(jsonArgs,
                    args => new SecurityGroupService().AddUserToSecurityGroup(args));
                break;
            case DelayedActionType.UpdateApprovalTemplateInUse:
                GenericExecuteAction<DelayedActionUpdateApprovalTemplateInUseArgs>(jsonArgs,
                    args => new ApprovalProcessService().DelayedUpdateApprovalProcessTemplate(args));
                break;

            // Units use DelayedActionRemoveAdministratorApprovalTemplateForIds, while roles and
            // privileges each have their own class, even though all three carry the same Ids,
            // ConfirmedIds and StartApprovalWithInactiveConfirmed properties.
            case DelayedActionType.RemoveAdministratorControlForUnits:
                GenericExecuteAction<DelayedActionRemoveAdministratorApprovalTemplateForIds>(jsonArgs,
                    args => new AdministratorControlService().DelayedRemoveAdministratorApprovalTemplateForUnit(args));
                break;
            case DelayedActionType.DeleteApprovalTemplateInUse:
                GenericExecuteAction<DelayedActionDeleteApprovalTemplateInUseArgs>(jsonArgs,
                    args => new ApprovalProcessService().DelayedDeleteTemplate(args));
                break;
            case DelayedActionType.RemoveAdministratorControlForRoles:
                GenericExecuteAction<DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs>(jsonArgs,
                    args => new AdministratorControlService().DelayedRemoveAdministratorApprovalTemplateForRole(args));
                break;
            case DelayedActionType.RemoveAdministratorControlForPrivileges:
                GenericExecuteAction<DelayedActionRemoveAdministratorApprovalTemplateForPrivilegeArgs>(jsonArgs,
                    args => new AdministratorControlService().DelayedRemoveAdministratorApprovalTemplateForPrivilege(args));
                break;
            case DelayedActionType.SetOnBehalfOfControl:
                GenericExecuteAction<DelayedActionSetOnBehalfOfControlArgs>(jsonArgs,
                    args => new AdministratorControlService().DelayedSetOnBehalfOfControlApprovalProcess(args));
                break;
            case DelayedActionType.CreateOnBehalfOf:
                GenericExecuteAction<DelayedActionCreateImpersonationArgs>(jsonArgs,
                    args => new AdministratorControlService().DelayedCreateOnBehalfOf(args));
                break;

            // Any value without a case throws here instead of being skipped, so a stored action of
            // that type fails when it is executed.
            default: throw new NotImplementedException($"The delayed action type: '{action}' has not been implemented.");
        }
    }

    /// <summary>
    /// Overload for actions that only need their arguments; the user info that Impersonate supplies
    /// is discarded. The T constraint guarantees that GetExecutingUserInfo exists on the
    /// deserialized object.
    /// </summary>
    private static void GenericExecuteAction<T>(string serializedArgs, Action<T> action) where T : DelayedActionArgs
    {
        using TextReader reader = new StringReader(serializedArgs);
        // The text is parsed before impersonation, so the identity used comes from the stored
        // ExecutingUserId and ExecutingUserOrgId. The using declaration disposes the reader only
        // when the method returns.
        T args = XmlSerializerSingleton<T>.Deserialize(reader);

        // Executing the action thorough impersonation as if the person who added it is the one executing it.
        Session.Impersonate(args.GetExecutingUserInfo(), (_) => action(args));
    }

    /// <summary>
    /// Performs the same steps as the other overload, but the delegate also receives the user info
    /// passed to the Impersonate callback, for handlers that must be constructed with it.
    /// </summary>
    private static void GenericExecuteAction<T>(string serializedArgs, Action<T, EsdhUserInfo> action) where T : DelayedActionArgs
    {
        using TextReader reader = new StringReader(serializedArgs);
        T args = XmlSerializerSingleton<T>.Deserialize(reader);

        // Executing the action thorough impersonation as if the person who added it is the one executing it.
        Session.Impersonate(args.GetExecutingUserInfo(), (uinf) => action(args, uinf));
    }



}
