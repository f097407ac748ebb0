/*
 * Pairs an organization id with a trust code for one membership that UserFactory creates.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Users
{
    public class OrganizationTrustCode
    {
        public int OrgId { get; set; }
        public int TrustCode { get; set; }
    }
}
