using PrivaVia.Product.F2.Common.SecurityGroups.Interfaces;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Adds one user to a group and asks for the authority's groups back, which is why AuthorityId
    /// is carried alongside the group and user ids.
    /// </summary>
    public class AddUserToSecurityGroupAndGetSecurityGroupsArgs : IGetAndPopulateSecurityGroupsArgs
    {
        /// <summary>
        /// The id of the authority.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// The id of the security group.
        /// </summary>
        public int SecurityGroupId { get; set; }

        /// <summary>
        /// The id of the user.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Serialization only
        /// </summary>
        public AddUserToSecurityGroupAndGetSecurityGroupsArgs()
        {
        }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        /// <param name="authorityId">The id of the authority.</param>
        /// <param name="securityGroupId">The id of the security group.</param>
        /// <param name="userId">The id of the user.</param>
        public AddUserToSecurityGroupAndGetSecurityGroupsArgs(int authorityId, int securityGroupId, int userId)
        {
            // Values are stored unchecked; zero or negative ids reach the caller as given.
            AuthorityId = authorityId;
            SecurityGroupId = securityGroupId;
            UserId = userId;
        }
    }
}
