using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    /// <summary>
    /// Raised when something on a dossier (its parties, documents, ...) changed, by node id.
    /// </summary>
    public class DossierModifiedDomainEvent : EsdhDomainEvent
    {
        public long DossierNodeId { get; }

        public DossierModifiedDomainEvent(EsdhUserInfo uinf, long dossierNodeId) : base(uinf)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
