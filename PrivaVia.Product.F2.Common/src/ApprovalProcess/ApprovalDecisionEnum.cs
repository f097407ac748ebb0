/*
 * Four approval decisions, stored as a byte: approve, return, overrule and resume.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public enum ApprovalDecisionEnum : byte
    {
        Approve,
        Return,
        Overrule,
        Resume
    }
}
