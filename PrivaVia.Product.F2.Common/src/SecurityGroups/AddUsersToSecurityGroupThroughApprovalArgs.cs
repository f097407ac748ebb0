using System;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Represents the args of
    /// a mass addition of users
    /// to a security group.
    /// </summary>
    public class AddUsersToSecurityGroupThroughApprovalArgs : ReplayableActionArgs
    {
        /// <summary>
        /// The operation args.
        /// </summary>
        public AddUserToSecurityGroupMassOperationArgs Args { get; set; }

        /// <summary>
        /// The controlled memembership.
        /// </summary>
        public ControlledMembership ControlledMembership { get; set; }

        /// <summary>
        /// Serialization only
        /// </summary>
        [Obsolete("For serialization only")]
        public AddUsersToSecurityGroupThroughApprovalArgs()
            : base(ReplayActionsEnum.AddUserToSecurityGroup)
        {
        }

        /// <summary>
        /// Registers the action as AddUserToSecurityGroup for replay, wrapping the mass-operation
        /// args with the membership that needs approval. Both values are stored as given, including
        /// null.
        /// </summary>
        public AddUsersToSecurityGroupThroughApprovalArgs(AddUserToSecurityGroupMassOperationArgs args, ControlledMembership controlledMembership)
            : base(ReplayActionsEnum.AddUserToSecurityGroup)
        {
            Args = args;
            ControlledMembership = controlledMembership;
        }
    }
}
