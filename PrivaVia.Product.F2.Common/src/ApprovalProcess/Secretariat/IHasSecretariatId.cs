/*
 * Exposes settable nullable long ids for a secretariat, an approver and a recipient.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    public interface IHasSecretariatId
    {
        long? SecretariatId { get; set; }

        long? ApproverId { get; set; }

        long? RecipientId { get; set; }
    }
}
