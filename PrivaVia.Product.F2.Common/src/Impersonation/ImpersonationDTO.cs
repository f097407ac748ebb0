using System;

namespace PrivaVia.Product.F2.Common.Impersonation
{
    /// <summary>
    /// One impersonation: StaffId acts on behalf of OnBehalfOfStaffId within Scope, between
    /// ActiveFrom and ActiveTo. CreatedByAdmin is true when another account created it.
    /// </summary>
    public class ImpersonationDTO
    {
        public long Id { get; set; }
        public int StaffId { get; set; }
        public string Username { get; set; }
        public int OnBehalfOfStaffId { get; set; }
        public int OnBehalfOfUserId { get; set; }
        public string OnBehalfOfUsername { get; set; }
        public ImpersonationScope Scope { get; set; }
        public NotificationType NotificationType { get; set; }
        public string NotificationOrgName { get; set; }
        public DateTime? ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }
        public bool CreatedByAdmin { get; set; }
    }
}
