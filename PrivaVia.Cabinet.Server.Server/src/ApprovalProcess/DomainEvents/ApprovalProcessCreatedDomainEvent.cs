using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents
{
    /// <summary>
    /// Raised when an approval process is created on a dossier. The data is the node id of the approval's dossier.
    /// </summary>
    public class ApprovalProcessCreatedDomainEvent : F2ObjectDomainEventBase<long>
    {
        public long ApprovalId { get; }

        public ApprovalProcessCreatedDomainEvent(EsdhUserInfo uinf, long approvalId, long dossierNodeId) : base(uinf, dossierNodeId)
        {
            ApprovalId = approvalId;
        }
    }
}
