/*
 * Status of an approval, stored as a byte. Each member carries a Description text, and the type is
 * bound to EnumLocalizer as its TypeConverter.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// Is "Lukket", "Godkendt", "Afventende genoptagelse", "Tilbage til revison (id=3) "
    //  Godkendt betinget af ændringer (id=4) , "Under revison (id=5) "
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum ApprovalStatus : byte
    {
        /// <summary>
        /// None is value 0 and its description is pending approval, so a default or unset status
        /// reads as awaiting approval rather than as no status.
        /// </summary>
        [Description("pending approval")]
        None,
        [Description("approved")]
        Approved,
        [Description("pending reapproval")]
        ApprovalSuspended,
        /// <summary>
        /// Implicit value 3, matching id=3 in the summary above. Values follow member order, so
        /// inserting a member here would shift Revising, Cancelled and every later stored byte.
        /// </summary>
        [Description("pending approval after revision")]
        PendingReview,
        [Description("conditionally approved")]
        ConditionallyApproved,
        [Description("undergoing revision")]
        Revising,
        [Description("cancelled")]
        Cancelled,
        [Description("rejected")]
        Rejected,
        [Description("to be approved")]
        ToBeApproved,
        [Description("requested approval expired")]
        RequestedApprovalExpired
    }
}
