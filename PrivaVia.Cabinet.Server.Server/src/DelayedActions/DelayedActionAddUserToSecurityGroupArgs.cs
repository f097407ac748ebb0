/*
 * Holds the arguments for adding users to a security group once an approval is accepted. The
 * AddUsersToSecurityGroup case later passes them to SecurityGroupService.AddUserToSecurityGroup
 * while impersonating the requesting user.
 */
using System.ComponentModel.DataAnnotations;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.SecurityGroups;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionAddUserToSecurityGroupArgs : DelayedActionArgs
{
    public AddUserToSecurityGroupMassOperationArgs Args { get; set; }
    public ControlledMembership ControlledMembership { get; set; }

    public DelayedActionAddUserToSecurityGroupArgs()
    {
    }

    /// <summary>
    /// The base constructor records the current user first. The class then stores Args and
    /// ControlledMembership taken out of the approval request instead of the request itself, so a
    /// null args throws at the first assignment.
    /// </summary>
    public DelayedActionAddUserToSecurityGroupArgs(AddUsersToSecurityGroupThroughApprovalArgs args, ICurrentUserInformation currentUserInformation) : base(currentUserInformation)
    {
        Args = args.Args;
        ControlledMembership = args.ControlledMembership;
    }
}
