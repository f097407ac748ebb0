/*
 * Carries an array of MembershipObject entries as one settable property.
 */
using PrivaVia.Product.F2.Common.Members;

namespace PrivaVia.Product.F2.Common.Party
{
    public class MembershipsDTO
    {
        #region Properties

        public MembershipObject[] Memberships { get; set; }

        #endregion Properties
    }
}
