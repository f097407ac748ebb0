using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Base class for all edit security group
    /// functions that return the updated list of
    /// security groups in the authority.
    /// </summary>
    public class EditSecurityGroupsBaseResult
    {
        /// <summary>
        /// The security groups.
        /// </summary>
        public List<SecurityGroupDTO> SecurityGroups { get; set; }

        /// <summary>
        /// Leaves SecurityGroups null.
        /// </summary>
        public EditSecurityGroupsBaseResult()
        {
        }

        /// <summary>
        /// Stores the given list as is, null included.
        /// </summary>
        public EditSecurityGroupsBaseResult(List<SecurityGroupDTO> securityGroups)
        {
            SecurityGroups = securityGroups;
        }
    }
}
