using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents
{
    /// <summary>
    /// Raised when an actor of an approval process acts on its current step. The data is the node id of the approval's dossier.
    /// </summary>
    public class ApprovalProcessActionDomainEvent : F2ObjectDomainEventBase<long>
    {
        public ApprovalProcessActionDomainEvent(EsdhUserInfo uinf, long dossierNodeId) : base(uinf, dossierNodeId)
        {
        }
    }
}
