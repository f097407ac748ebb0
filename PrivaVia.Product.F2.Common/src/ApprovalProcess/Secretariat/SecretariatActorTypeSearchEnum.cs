/*
 * Secretariat actor filter for searches: both kinds, approvers only, or info recipients only.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    public enum SecretariatActorTypeSearchEnum
    {
        Both,
        Approver,
        InfoRecipient
    }
}
