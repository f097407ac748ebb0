/*
 * Event raised when a dossier is put in the bin; it passes the user info and dossier to the base.
 */
namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    using PrivaVia.Product.F2.Common;

    public class DossierPutInBinDomainEvent : DossierDomainEventBase
    {
        public DossierPutInBinDomainEvent(EsdhUserInfo uinf, F2Dossier d) : base(uinf, d)
        {
        }
    }
}
