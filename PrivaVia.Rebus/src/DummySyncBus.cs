/*
 * Exposes DummyCSyncBus through the Rebus ISyncBus interface by forwarding each ISyncBus member,
 * with its arguments unchanged, to the inherited member of the same name. DummyAdvancedApi creates
 * one over its DummyBus and returns it from SyncBus.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Utility;

using Rebus.Bus.Advanced;

namespace PrivaVia.Rebus
{
    public class DummySyncBus : DummyCSyncBus, ISyncBus
    {
        /// <summary>
        /// The given ICBus goes to the base constructor; this class keeps no state of its own.
        /// </summary>
        public DummySyncBus(ICBus bus) : base(bus)
        {}

        /// <summary>
        /// These are implemented explicitly, so they are reached only through an ISyncBus
        /// reference.
        /// </summary>
        void ISyncBus.SendLocal(object commandMessage, IDictionary<string, string> optionalHeaders) => SendLocal(commandMessage, optionalHeaders); 
        void ISyncBus.Send(object commandMessage, IDictionary<string, string> optionalHeaders) => Send(commandMessage, optionalHeaders);
        void ISyncBus.Reply(object replyMessage, IDictionary<string, string> optionalHeaders) => Reply(replyMessage, optionalHeaders);
        void ISyncBus.Defer(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders) => Defer(delay, message, optionalHeaders);
        void ISyncBus.DeferLocal(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders) => DeferLocal(delay, message, optionalHeaders);
        void ISyncBus.Subscribe<TEvent>() => Subscribe<TEvent>();
        void ISyncBus.Subscribe(Type eventType) => Subscribe(eventType);
        void ISyncBus.Unsubscribe<TEvent>() => Unsubscribe<TEvent>();
        void ISyncBus.Unsubscribe(Type eventType) => Unsubscribe(eventType);
        void ISyncBus.Publish(object eventMessage, IDictionary<string, string> optionalHeaders) => Publish(eventMessage, optionalHeaders);
    }
}
