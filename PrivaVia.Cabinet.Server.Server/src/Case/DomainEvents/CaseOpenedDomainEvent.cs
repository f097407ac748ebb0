/*
 * A distinct event type that adds no state: its constructor hands the user info and case unchanged
 * to CaseDomainEventBase.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Case.DomainEvents
{
    public class CaseOpenedDomainEvent : CaseDomainEventBase
    {
        public CaseOpenedDomainEvent(EsdhUserInfo uinf, F2Case openedCase) : base(uinf, openedCase)
        {
        }
    }
}
