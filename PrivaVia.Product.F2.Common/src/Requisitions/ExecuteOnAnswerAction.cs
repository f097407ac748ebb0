/*
 * Values start at 1, so 0, the default, names no member.
 */
namespace PrivaVia.Product.F2.Common.Requisitions {
    public enum ExecuteOnAnswerAction {
        AnswerSentOrApprovalApproved = 1,
        AnswerSent = 2,
        ApprovalApproved = 3
    }
}
