/*
 * Describes one organization plus trust code that UserFactory makes sure exist before it adds the
 * membership.
 */
namespace PrivaVia.Cabinet.Server.Server.Users
{
    public class OrganizationTrustCodeMembership
    {
        public string OrgSyncKey { get; set; }
        public string OrgName { get; set; }
        public string OrgType { get; set; }
        /// <summary>
        /// Nullable because UserFactory writes the resolved organization id here. It reads the
        /// value back with .Value.
        /// </summary>
        public int? OrgId { get; set; }
        public int ParentOrgId { get; set; }
        public int TrustCode { get; set; }
        public string TrustCodeName { get; set; }
        public string TrustCodeDescription { get; set; }
        public string TrustCodeCategory { get; set; }
    }
}
