using System.Linq;

namespace PrivaVia.Product.F2.Common.ApprovalProcess;

public static class ApprovalOverruleHelper
{
    /// <summary>
    /// The sequence number of the step after the step holding the approver who will resume the
    /// process (one who conditionally approved, or returned it to an approver); null when no such
    /// approver exists.
    /// </summary>
    public static int? GetSequenceNumberForStepAfterResumersStep(ApprovalProcessDTO process)
    {
        ApprovalStepBaseDTO? resumersStep = process.Steps.FirstOrDefault(s => s.Approvers.Any(a =>
            a.ApprovalStatus == ApprovalStatus.ConditionallyApproved ||
            (a.ApprovalStatus == ApprovalStatus.PendingReview && (a as ApproverDTO)?.ReturnToApproverId != null)));
        return resumersStep == null ? null : resumersStep.SequenceNumber + 1;
    }
}
