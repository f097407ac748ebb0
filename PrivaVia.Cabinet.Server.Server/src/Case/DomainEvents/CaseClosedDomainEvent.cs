/*
 * Event passing the acting user and the closed case straight to the shared case-event base.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Case.DomainEvents
{
    public class CaseClosedDomainEvent : CaseDomainEventBase
    {
        public CaseClosedDomainEvent(EsdhUserInfo uinf, F2Case closedCase) : base(uinf, closedCase) { }
    }
}
