/*
 * Carries the changed F2ManagerCase and the acting user to the domain event handlers;
 * F2ManagerCaseHandler raises it from Create, Save and SaveCompleted.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class F2ManagerCaseChangedDomainEvent
        : F2ObjectDomainEventBase<F2ManagerCase>
    {
        public F2ManagerCaseChangedDomainEvent(EsdhUserInfo uinf, F2ManagerCase mc) : base(uinf, mc) { }
    }
}
