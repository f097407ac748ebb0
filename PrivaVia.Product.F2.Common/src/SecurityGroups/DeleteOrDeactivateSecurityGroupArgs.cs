using PrivaVia.Product.F2.Common.SecurityGroups.Interfaces;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Arg for DeleteOrDeactivateSecurityGroup.
    /// </summary>
    public class DeleteOrDeactivateSecurityGroupArgs : IDeleteOrDeactivateSecurityGroupArgs, IGetAndPopulateSecurityGroupsArgs
    {
        /// <summary>
        /// The doc id of the security group to deactivate.
        /// </summary>
        public int SecurityGroupDocId { get; set; }

        /// <summary>
        /// The authority id.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// Apparently we don't do F2 serialization
        /// of Plain-Old C# Objects, so we
        /// need to fake an empty constructor.
        /// </summary>
        [System.Obsolete("For serialization only!")]
        public DeleteOrDeactivateSecurityGroupArgs()
        {
        }

        /// <summary>
        /// Pure-Old-C#-Objects constructor to make testing possible.
        /// </summary>
        /// <param name="securityGroupDocId">The id of the security group doc.</param>
        /// <param name="authorityId">The id of the authority doc.</param>
        public DeleteOrDeactivateSecurityGroupArgs( int securityGroupDocId, int authorityId )
        {
            // AuthorityId selects which authority's groups are returned with the result.
            SecurityGroupDocId = securityGroupDocId;
            AuthorityId = authorityId;
        }
    }
}
