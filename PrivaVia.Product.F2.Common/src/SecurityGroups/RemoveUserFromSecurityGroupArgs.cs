using PrivaVia.Product.F2.Common.SecurityGroups.Interfaces;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Removes one user from a group; the name goes into the reversal log entry and AuthorityId
    /// selects the groups returned.
    /// </summary>
    public class RemoveUserFromSecurityGroupArgs : IRemoveUserFromSecurityGroupArgs, IGetAndPopulateSecurityGroupsArgs
    {
        /// <summary>
        /// The name of the security group.
        /// </summary>
        public string SecurityGroupName { get; set; }

        /// <summary>
        /// The id of the security group.
        /// </summary>
        public int SecurityGroupId { get; set; }

        /// <summary>
        /// The id of the user.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// The id of the authority that contains the security group.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// Serialization only.
        /// </summary>
        public RemoveUserFromSecurityGroupArgs()
        {
        }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        /// <param name="securityGroupId">The id of the security group.</param>
        /// <param name="userId">The id of the user to remove.</param>
        /// <param name="securityGroupName">The name of the security group, used in the reversal log entry.</param>
        /// <param name="authorityId">The id of the authority.</param>
        public RemoveUserFromSecurityGroupArgs(int securityGroupId, int userId, string securityGroupName, int authorityId)
        {
            // Values are stored unchecked, including a null name.
            SecurityGroupId = securityGroupId;
            UserId = userId;
            SecurityGroupName = securityGroupName;
            AuthorityId = authorityId;
        }
    }
}
