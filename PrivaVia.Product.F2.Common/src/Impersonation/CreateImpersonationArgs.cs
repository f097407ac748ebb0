using System;

namespace PrivaVia.Product.F2.Common.Impersonation
{
    /// <summary>
    /// Request that User may act on behalf of OnBehalfOfUser within Scope, between ActiveFrom and
    /// ActiveTo; carried through an approval when on-behalf-of is under administrator control.
    /// </summary>
    public class CreateImpersonationArgs
    {
        public UserIdentification User { get; set; }
        public UserIdentification OnBehalfOfUser { get; set; }
        public ImpersonationScope Scope { get; set; }
        public NotificationType NotificationType { get; set; }
        public int? NotificationOrgId { get; set; }
        public DateTime? ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }

        /// <summary>
        /// Confirmed by the user: start the approval with inactive users/roles/units.
        /// </summary>
        public bool StartApprovalWithInactiveConfirmed { get; set; }
    }
}
