/*
 * Approval state, localized through EnumLocalizer, and dispatch status, with no converter. Zero
 * has an empty Description in both, so an unset value reads as DontCare or None.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Approval state.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum ApprovalStateType
    {
        [Description("")]
        DontCare = 0,
        ApprovalReturned = 1,
        Approved = 2,
        ConditionallyApproved = 3,
    }

    /// <summary>
    /// Dispatch status.
    /// </summary>
    public enum DispatchStatus
    {
        [Description("")]
        None = 0,
        [Description("Delayed#DispatchStatus")]
        Delayed = 1,
        [Description("Recalled#DispatchStatus")]
        Recalled = 2,
        /// <summary>
        /// ReadyToSend also has an empty Description, like None.
        /// </summary>
        [Description("")]
        ReadyToSend = 3,
    }
}
