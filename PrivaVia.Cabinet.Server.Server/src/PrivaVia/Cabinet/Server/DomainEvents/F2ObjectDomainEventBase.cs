/*
 * Generic base for domain events about an object: it keeps that object as Data, with or without
 * the acting user's info.
 */
#nullable enable
using Castle.MicroKernel;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.DomainEvents
{
    public abstract class F2ObjectDomainEventBase<T> : EsdhDomainEvent
    {
        public T Data { get; protected set; }

        /// <summary>
        /// Leaves UserInfo unset, for events that have no acting user.
        /// </summary>
        public F2ObjectDomainEventBase(T data) : base()
        {
            Data = data; 
        }

        public F2ObjectDomainEventBase(PrivaVia.Product.F2.Common.EsdhUserInfo uinf, T data) : base(uinf)
        {
            Data = data;
        }
    }
}
