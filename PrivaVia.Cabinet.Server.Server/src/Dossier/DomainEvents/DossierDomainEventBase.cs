using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    /// <summary>
    /// Base of the events that carry the acting user and a dossier.
    /// </summary>
    public abstract class DossierDomainEventBase : F2ObjectDomainEventBase<F2Dossier>
    {
        public F2Dossier Dossier => Data;

        protected DossierDomainEventBase(EsdhUserInfo uinf, F2Dossier dossier) : base(uinf, dossier)
        {
        }
    }
}
