/*
 * Event for a deleted attached dossier; it adds nothing beyond passing the user info and the
 * dossier to the generic base.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.AttachedDossiers.DomainEvents
{
    public class AttachedDossierDeletedDomainEvent : F2ObjectDomainEventBase<AttachedDossier>
    {
        public AttachedDossierDeletedDomainEvent(EsdhUserInfo uinf, AttachedDossier attachedDossier) : base(uinf, attachedDossier)
        {
        }
    }
}
