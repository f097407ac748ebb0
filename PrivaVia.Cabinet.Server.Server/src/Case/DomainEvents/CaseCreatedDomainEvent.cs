/*
 * Event handing the acting user and the created case to the shared case-event base, adding
 * nothing.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Case.DomainEvents
{
    public class CaseCreatedDomainEvent : CaseDomainEventBase
    {
        public CaseCreatedDomainEvent(EsdhUserInfo uinf, F2Case createdCase) : base(uinf, createdCase) { }
    }
}
