using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Returns the authority's groups after a member is removed.
    /// </summary>
    public class RemoveUserFromSecurityGroupResult
    {
        /// <summary>
        /// The security groups in the authority of the security group.
        /// </summary>
        public List<SecurityGroupDTO> SecurityGroupsFromAuthority { get; set; }

        /// <summary>
        /// Apparently we don't do F2 serialization
        /// of Plain-Old C# Objects, so we
        /// need to fake an empty constructor.
        /// </summary>
        [System.Obsolete("For serialization only!")]
        public RemoveUserFromSecurityGroupResult()
        {
        }

        /// <summary>
        /// Pure-Old-C#-Objects constructor to make testing possible.
        /// </summary>
        /// <param name="securityGroupsFromAuthority">The security groups in the authority of the security group.</param>
        public RemoveUserFromSecurityGroupResult(List<SecurityGroupDTO> securityGroupsFromAuthority)
        {
            // A null list is rejected, so this constructor always yields a list, possibly empty.
            SecurityGroupsFromAuthority = securityGroupsFromAuthority ??
                throw new System.ArgumentNullException( nameof( securityGroupsFromAuthority ) );
        }
    }
}
