using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    /// <summary>
    /// Raised when the last-modified stamp of the dossier with the given node id was written.
    /// </summary>
    public class DossierLastModifiedUpdatedDomainEvent : EsdhDomainEvent
    {
        public long DossierNodeId { get; }

        public DossierLastModifiedUpdatedDomainEvent(EsdhUserInfo uinf, long dossierNodeId) : base(uinf)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
