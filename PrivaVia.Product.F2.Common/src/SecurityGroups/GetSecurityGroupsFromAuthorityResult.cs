/*
 * Result of fetching an authority's security groups. It adds no members of its own and only passes
 * the given list through to the base class.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The result class for the function GetSecurityGroupsFromAuthority
    /// </summary>
    public class GetSecurityGroupsFromAuthorityResult : EditSecurityGroupsBaseResult
    {
        [System.Obsolete("For serialization only")]
        public GetSecurityGroupsFromAuthorityResult()
        {
        }

        public GetSecurityGroupsFromAuthorityResult(List<SecurityGroupDTO> securityGroups) : base(securityGroups)
        {
        }
    }
}
