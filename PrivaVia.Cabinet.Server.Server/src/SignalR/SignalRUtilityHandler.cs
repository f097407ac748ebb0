/*
 * Raises a domain event that carries the current user's info when a connections log dump is
 * requested. The event type adds nothing to its base event. The current-user service is resolved
 * from the container each time the property is read.
 */
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SignalR
{
    public class SignalRUtilityDomainEvent : EsdhDomainEvent
    {
        public SignalRUtilityDomainEvent(EsdhUserInfo uinf) : base(uinf)
        {
        }
    }

    public class SignalRUtilityHandler
    {
        private ICurrentUserService CurrentUserService
        {
            get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        }

        public void RequestConnectionsLogDump()
        {
            PrivaVia.Utility.DomainEvents.Raise(new SignalRUtilityDomainEvent(CurrentUserService.Context.CurrentUserInfo));
        }
    }
}
