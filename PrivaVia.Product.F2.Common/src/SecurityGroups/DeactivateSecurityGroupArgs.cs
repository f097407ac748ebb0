namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Argument class for deactivate security groups, to keep backward binary compatibility of the
    /// function that is called from clients.
    /// </summary>
    public class DeactivateSecurityGroupArgs
    {
        /// <summary>
        /// The doc id of the security group to deactivate.
        /// </summary>
        public int SecurityGroupDocId { get; set; }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        public DeactivateSecurityGroupArgs()
        {
        }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        /// <param name="securityGroupDocId">The doc id of the security group to deactivate.</param>
        public DeactivateSecurityGroupArgs(int securityGroupDocId)
        {
            // Only the group doc id is needed; no authority list is returned for this argument.
            SecurityGroupDocId = securityGroupDocId;
        }
    }
}
