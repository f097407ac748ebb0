/*
 * Kinds of delayed action, covering user, membership, security group, party info, role privilege,
 * administrator control, approval template and on-behalf-of operations.
 */
namespace PrivaVia.Cabinet.Server.Server.DelayedActions
{
    public enum DelayedActionType
    {
      /// <summary>
      /// No member has an explicit value, so UpdateUser is 0 and each later member is one higher;
      /// inserting or reordering shifts any stored numbers.
      /// </summary>
      UpdateUser,
      CreateUser,
      AddAndRemoveMemberships,
      AddUsersToSecurityGroup,
      SavePartyInfo,
      SaveUserProperties,
      CreateRolePrivilege,
      CreateSecurityGroup,
      SetAdministratorControl,
      UpdateApprovalTemplateInUse,
      RemoveAdministratorControlForUnits,
      DeleteApprovalTemplateInUse,
      RemoveAdministratorControlForRoles,
      RemoveAdministratorControlForPrivileges,
      SetOnBehalfOfControl,
      CreateOnBehalfOf
    }
}
