namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The arguments for creating a security group
    /// </summary>
    public class CreateSecurityGroupArgs
    {
        /// <summary>
        /// The id of the authority that will contain the security group.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// The name of the security group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The synchronization key of the security group.
        /// </summary>
        public string SynchonizationKey { get; set; }

        /// <summary>
        /// The synchronization key of the trust code.
        /// </summary>
        public string TrustCodeSynchronizationKey { get; set; }

        /// <summary>
        /// Serialization only
        /// </summary>
        public CreateSecurityGroupArgs()
        {
        }

        /// <summary>
        /// trustCodeSynchronizationKey defaults to null when no trust code key is given. Note the
        /// property is spelled SynchonizationKey, so serialized data uses that name.
        /// </summary>
        public CreateSecurityGroupArgs(int authorityId, string name, string synchronizationKey, string trustCodeSynchronizationKey = null)
        {
            AuthorityId = authorityId;
            Name = name;
            SynchonizationKey = synchronizationKey;
            TrustCodeSynchronizationKey = trustCodeSynchronizationKey;
        }
    }
}
