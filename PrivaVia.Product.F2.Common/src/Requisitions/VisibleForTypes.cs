/*
 * Lists the audiences a requisition can be made visible for. The type converter attribute routes
 * conversion of these values through EnumLocalizer, and every member's description key ends with
 * the same VisibleFor context.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// Each Description is a localization key in the form text#context.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(EnumLocalizer))]
    public enum VisibleForTypes
    {
        [System.ComponentModel.Description("Receiver#VisibleFor")]
        Receiver,
        [System.ComponentModel.Description("ReceiversUnit#VisibleFor")]
        ReceiversUnit,
        [System.ComponentModel.Description("AllWithAccess#VisibleFor")]
        AllWithAccess,
        [System.ComponentModel.Description("Unknown#VisibleFor")]
        Unknown,
        [System.ComponentModel.Description("AssignedMemberAndApprover#VisibleFor")]
        AssignedMemberAndApprover
    }
}
