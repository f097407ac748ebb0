/*
 * Event for a newly created attached dossier; it only passes the user info and the dossier to the
 * generic base.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
namespace PrivaVia.Cabinet.Server.Server.AttachedDossiers.DomainEvents
{
    public class AttachedDossierCreatedDomainEvent : F2ObjectDomainEventBase<AttachedDossier>
    {
        public AttachedDossierCreatedDomainEvent(EsdhUserInfo uinf, AttachedDossier attachedDossier) : base(uinf, attachedDossier)
        {
        }
    }
}
