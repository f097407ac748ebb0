/*
 * Four effectuate actions for secretariat handling: approve, return, see and resume.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    public enum EffectuateActionOption
    {
        Approve,
        Return,
        See,
        Resume
    }
}
