using System;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.DomainEvents
{
    /// <summary>
    /// Base of the server's domain events: carries the info of the user whose action raised the
    /// event, where there is one, for the handlers.
    /// </summary>
    public abstract class EsdhDomainEvent : IDomainEvent
    {
        public EsdhUserInfo UserInfo { get; protected set; }

        /// <summary>
        /// Each event gets its own id when it is made.
        /// </summary>
        public Guid EventId { get; } = Guid.NewGuid();

        /// <summary>
        /// Hash of the client the event came from, so that the client is not told of its own change.
        /// </summary>
        public string OriginatingClientHash { get; set; }

        protected EsdhDomainEvent()
        {
        }

        protected EsdhDomainEvent(EsdhUserInfo uinf)
        {
            UserInfo = uinf;
        }
    }
}
