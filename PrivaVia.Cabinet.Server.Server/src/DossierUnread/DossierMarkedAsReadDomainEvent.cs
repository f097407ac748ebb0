using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.DossierUnread
{
    /// <summary> Raised when a dossier is marked as read; Data is the dossier's node id. </summary>
    public class DossierMarkedAsReadDomainEvent : F2ObjectDomainEventBase<long>
    {
        public DossierMarkedAsReadDomainEvent(EsdhUserInfo uinf, long dossierNodeId) : base(uinf, dossierNodeId)
        {
        }
    }
}
