namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The arguments for creating a security group through an approval.
    /// </summary>
    public class CreateSecurityGroupThroughApprovalArgs : CreateSecurityGroupArgs
    {
        /// <summary>
        /// The controlled privilege.
        /// </summary>
        public RolePrivilege ControlledPrivilege { get; set; }

        /// <summary>
        /// The name of the trust to be created.
        /// </summary>
        public string ToBeCreatedTrustName { get; set; }

        /// <summary>
        /// The title of the security group.
        /// </summary>
        public string SecurityGroupTitle { get; set; }

        /// <summary>
        /// Whether the approval is started with inactive confirmed.
        /// </summary>
        public bool StartApprovalWithInactiveConfirmed { get; set; }

        /// <summary>
        /// Serialization only
        /// </summary>
        public CreateSecurityGroupThroughApprovalArgs()
        {
        }

        /// <summary>
        /// Copies AuthorityId, Name and both synchronization keys from arg; arg must not be null.
        /// StartApprovalWithInactiveConfirmed is not set here and stays false.
        /// </summary>
        public CreateSecurityGroupThroughApprovalArgs(RolePrivilege controlledPrivilege, CreateSecurityGroupArgs arg, string toBeCreatedTrustName, string securityGroupTitle)
            : base(arg.AuthorityId, arg.Name, arg.SynchonizationKey, arg.TrustCodeSynchronizationKey)
        {
            ControlledPrivilege = controlledPrivilege;
            ToBeCreatedTrustName = toBeCreatedTrustName;
            SecurityGroupTitle = securityGroupTitle;
        }
    }
}
