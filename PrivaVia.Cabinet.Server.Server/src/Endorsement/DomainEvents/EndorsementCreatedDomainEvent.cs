/*
 * Wraps an endorsement together with the acting user's info by passing both to the generic
 * domain-event base typed on Endorsement. It adds no state or behaviour of its own.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Endorsement.DomainEvents
{
    public class EndorsementCreatedDomainEvent : F2ObjectDomainEventBase<PrivaVia.Cabinet.Server.Server.Endorsement.Endorsement>
    {
        public EndorsementCreatedDomainEvent(EsdhUserInfo uinf, Endorsement endorsement): base (uinf, endorsement)
        {

        }
    }
}
