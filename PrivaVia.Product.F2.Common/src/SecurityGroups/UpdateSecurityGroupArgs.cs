using PrivaVia.Product.F2.Common.SecurityGroups.Interfaces;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The arguments for the UpdateSecurityGroup function
    /// </summary>
    public class UpdateSecurityGroupArgs : IUpdateSecurityGroupArgs, IGetAndPopulateSecurityGroupsArgs
    {
        public int SecurityGroupDocId { get; set; }
        public string Name { get; set; }
        public string SynchronizationKey { get; set; }

        /// <summary>
        /// The id of the authority which contains
        /// the security group and which will be
        /// returned by the call.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// Serialization only
        /// </summary>
        public UpdateSecurityGroupArgs()
        {

        }
        public UpdateSecurityGroupArgs(int securityGroupDocId, int authorityId, string name, string synchronizationKey)
        {
            SecurityGroupDocId = securityGroupDocId;
            AuthorityId = authorityId;
            Name = name;
            SynchronizationKey = synchronizationKey;
        }
    }
}
