/*
 * Event raised when a dossier is created; it hands the user info and dossier to the base.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    public class DossierCreatedDomainEvent : DossierDomainEventBase
    {
        public DossierCreatedDomainEvent(EsdhUserInfo uinf, F2Dossier d) : base(uinf, d)
        {
        }
    }
}
