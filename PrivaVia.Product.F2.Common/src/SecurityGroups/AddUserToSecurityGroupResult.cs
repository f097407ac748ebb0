using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The result of adding a user to a security group
    /// </summary>
    public class AddUserToSecurityGroupResult : EditSecurityGroupsBaseResult
    {
        /// <summary>
        /// Serialization only
        /// </summary>
        public AddUserToSecurityGroupResult()
        {
        }

        /// <summary>
        /// Carries the updated list of security groups in the authority.
        /// </summary>
        public AddUserToSecurityGroupResult(List<SecurityGroupDTO> securityGroups)
            : base(securityGroups)
        {
        }
    }
}
