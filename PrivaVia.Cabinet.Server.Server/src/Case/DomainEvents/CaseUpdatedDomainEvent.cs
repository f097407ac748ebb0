/*
 * Differs from its sibling event only by type; both constructor arguments go straight to
 * CaseDomainEventBase.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Case.DomainEvents
{
    public class CaseUpdatedDomainEvent : CaseDomainEventBase
    {
        public CaseUpdatedDomainEvent(EsdhUserInfo uinf, F2Case updatedCase) : base(uinf, updatedCase)
        {
        }
    }
}
