using PrivaVia.Product.F2.Common.Party;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Result class for DeleteOrDeactivateSecurityGroup.
    /// </summary>
    public class DeleteOrDeactivateSecurityGroupResult
    {
        /// <summary>
        /// The result of the operation.
        /// </summary>
        public DeleteOrDeactivateResultEnum ResultCode { get; set; }

        /// <summary>
        /// The security groups in the authority of the group.
        /// </summary>
        public List<SecurityGroupDTO> SecurityGroupsFromAuthority { get; set; }

        /// <summary>
        /// Apparently we don't do F2 serialization
        /// of Plain-Old-C#-Objects, so we
        /// need to fake an empty constructor.
        /// </summary>
        [System.Obsolete( "For serialization only!" )]
        public DeleteOrDeactivateSecurityGroupResult()
        {
        }

        /// <summary>
        /// Pure-Old-C#-Objects constructor to make testing possible.
        /// </summary>
        /// <param name="resultCode">The Result of the operation.</param>
        /// <param name="securityGroupsFromAuthority">The security groups in the authority.</param>
        public DeleteOrDeactivateSecurityGroupResult(DeleteOrDeactivateResultEnum resultCode,
            List<SecurityGroupDTO> securityGroupsFromAuthority)
        {
            // ResultCode tells whether the group was deleted or deactivated.
            ResultCode = resultCode;
            // A null list is rejected here, so results built with this constructor always carry a
            // list, possibly empty.
            SecurityGroupsFromAuthority = securityGroupsFromAuthority ??
                throw new System.ArgumentNullException( nameof( securityGroupsFromAuthority ) );
        }
    }
}
