namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The arguments for the GetSecurityGroupsFromAuthority function
    /// </summary>
    public class GetSecurityGroupsFromAuthorityArgs
    {
        /// <summary>
        /// The id of the authority for which you want to
        /// retrieve the groups.
        /// </summary>
        public int OrganizationId { get; set; }

        /// <summary>
        /// Serialization only.
        /// </summary>
        [System.Obsolete("For serialization only")]
        public GetSecurityGroupsFromAuthorityArgs()
        {
        }

        /// <summary>
        /// OrganizationId is the authority whose groups are listed.
        /// </summary>
        public GetSecurityGroupsFromAuthorityArgs(int organizationId) => OrganizationId = organizationId;
    }
}
