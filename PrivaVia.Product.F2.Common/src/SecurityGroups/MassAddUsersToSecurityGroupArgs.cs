using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.DossierOperations;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Represents the args of
    /// a mass addition of users
    /// to a security group.
    /// </summary>
    public class MassAddUsersToSecurityGroupArgs : ReplayableActionArgs
    {
        /// <summary>
        /// The operation args.
        /// </summary>
        public List<AddUserToSecurityGroupMassOperationArgs> AddUsersToSecurityGroupArgs { get; set; }

        /// <summary>
        /// Parameterless constructor for serialization only.
        /// </summary>
        public MassAddUsersToSecurityGroupArgs()
            : base(ReplayActionsEnum.AddUserToSecurityGroup)
        {
        }

        /// <summary>
        /// Registers the action as AddUserToSecurityGroup for replay, so replay treats it like the
        /// approval-based add. The list is stored as given; null or empty lists are not checked
        /// here.
        /// </summary>
        public MassAddUsersToSecurityGroupArgs(List<AddUserToSecurityGroupMassOperationArgs> addUsersToSecurityGroupArgs)
            : base(ReplayActionsEnum.AddUserToSecurityGroup)
        {
            AddUsersToSecurityGroupArgs = addUsersToSecurityGroupArgs;
        }
    }
}
