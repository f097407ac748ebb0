/*
 * An abstract approver contract: checks for an assigned approver and for an inactive approver,
 * plus an optional document id.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [System.Serializable]
    public abstract class IApprover
    {
        public abstract bool HasInactiveApprover();
        public abstract bool HasApprover();

        public abstract int? IApproverDocId { get; }
    }
}
