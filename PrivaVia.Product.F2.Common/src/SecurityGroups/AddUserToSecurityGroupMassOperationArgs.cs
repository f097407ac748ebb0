namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    using Party;

    /// <summary>
    /// Class that represents an add user to security group argument used in the mass-add operation.
    /// </summary>
    public class AddUserToSecurityGroupMassOperationArgs : PartyMassOperationArgs
    {
        /// <summary>
        /// The id of the authority in which the security group lives.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// The id of the security group.
        /// </summary>
        public int SecurityGroupId { get; set; }

        /// <summary>
        /// Initializes an empty argument. Use for serialization only
        /// </summary>
        [System.Obsolete("For serialization only")]
        public AddUserToSecurityGroupMassOperationArgs()
        {
        }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        /// <param name="docId">The doc id of the user.</param>
        /// <param name="docSearchId">The doc search id of the user.</param>
        /// <param name="name">The name of the user.</param>
        /// <param name="authorityId">The id of the authority.</param>
        /// <param name="securityGroupId">The id of the access group.</param>
        public AddUserToSecurityGroupMassOperationArgs(int docId, int docSearchId, string name, int authorityId, int securityGroupId)
            : base(docId, docSearchId, name)
        {
            // The doc id, doc search id and name go to the base party args; this class only adds
            // where the group lives. One instance describes a single user in a mass add.
            AuthorityId = authorityId;
            SecurityGroupId = securityGroupId;
        }
    }
}
