using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents
{
    /// <summary>
    /// Raised when an approval process is updated. The data is the node id of the approval's dossier.
    /// </summary>
    public class ApprovalProcessUpdatedDomainEvent : F2ObjectDomainEventBase<long>
    {
        public ApprovalProcessUpdatedDomainEvent(EsdhUserInfo uinf, long dossierNodeId) : base(uinf, dossierNodeId)
        {
        }
    }
}
