using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The result returned by the UpdateSecurityGroup function
    /// </summary>
    public class UpdateSecurityGroupResult : EditSecurityGroupsBaseResult
    {
        /// <summary>
        /// Serialization only
        /// </summary>
        public UpdateSecurityGroupResult()
        {
        }

        public UpdateSecurityGroupResult(List<SecurityGroupDTO> securityGroups)
            : base(securityGroups)
        {
        }
    }
}
