namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Arguments for the operation get security group properties
    /// </summary>
    public class GetSecurityGroupPropertiesArgs
    {
        /// <summary>
        ///  The docid of the security group for which to retrieve properties
        /// </summary>
        public int AccessGroupOrganizationId { get; set; }

        /// <summary>
        /// Leaves the id at zero.
        /// </summary>
        public GetSecurityGroupPropertiesArgs()
        {
        }

        /// <param name="accessGroupOrganizationId">The database id of the access group for the security group</param>
        public GetSecurityGroupPropertiesArgs(int accessGroupOrganizationId)
        {
            // The database id of the access group, not the group's doc id.
            AccessGroupOrganizationId = accessGroupOrganizationId;
        }
    }
}
