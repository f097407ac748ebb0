/*
 * Same actions as EffectuateActionOption plus Release at 0, so each shared name is one higher
 * here.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    public enum FastTrackOption
    {
        Release,
        Approve,
        Return,
        See,
        Resume
    }
}
