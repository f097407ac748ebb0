/*
 * An abstract base for info recipients that exposes only an optional document id.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [System.Serializable]
    public abstract class IApprovalInfoRecipient
    {
        public abstract int? IApprovalInfoRecipientDocId { get; }
    }
}
