namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Argument naming the security group to reactivate by doc id.
    /// </summary>
    public class ReactivateSecurityGroupArgs
    {
        /// <summary>
        /// The doc id of the security group to reactivate.
        /// </summary>
        public int SecurityGroupDocId { get; set; }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        public ReactivateSecurityGroupArgs()
        {
        }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        /// <param name="securityGroupDocId">The doc id of the security group to reactivate.</param>
        public ReactivateSecurityGroupArgs(int securityGroupDocId)
        {
            SecurityGroupDocId = securityGroupDocId;
        }
    }
}
