using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
    /// <summary>
    /// Used to indicate what sort of activities are being shown in the versionhistory on approvalprocesses on documents
    /// Based on TaskAchiveActionTypes
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum ApprovalVersionActionTypes
    {
        /// <summary>
        /// Numbered explicitly from 0 to 9. New actions take 10 and up, so stored history keeps its
        /// meaning.
        /// </summary>
        ApprovalVersion_Started = 0,
        ApprovalVersion_Approved = 1,
        ApprovalVersion_Returned = 2,
        ApprovalVersion_Retracted = 3,
        ApprovalVersion_Resumed = 4,
        ApprovalVersion_Overrule = 5,
        ApprovalVersion_Edited = 6,
        ApprovalVersion_Seen = 7,
        /// <summary>
        /// The recommended-action values record a secretariat recommendation apart from a direct
        /// approval or return.
        /// </summary>
        ApprovalVersion_RecommendedActionApproved = 8,
        ApprovalVersion_RecommendedActionReturned = 9
    }
}
