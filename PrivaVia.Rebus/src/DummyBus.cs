/*
 * Makes DummyBus usable where a Rebus IBus is expected by mapping each IBus member onto the
 * matching member inherited from DummyCBus. Advanced is created on first read and cached, and
 * Reset clears that cache along with the base state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PrivaVia.Utility;

using Rebus.Bus;
using Rebus.Bus.Advanced;
using Rebus.Pipeline;
using Rebus.Transport;

namespace PrivaVia.Rebus
{
    public class DummyBus : DummyCBus, IBus
    {
        private IAdvancedApi _advancedApi;

        /// <summary>
        /// After Reset, the next read of Advanced builds a fresh DummyAdvancedApi, so a
        /// DummySyncBus from before the reset is no longer handed out.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _advancedApi = null;
        }

        public IAdvancedApi Advanced
        {
            get
            {
                if(_advancedApi == null) _advancedApi = new DummyAdvancedApi(this);
                return _advancedApi;
            }
        }

        /// <summary>
        /// These are explicit IBus implementations, so they do not clash with the inherited methods
        /// of the same names; each passes its arguments through unchanged.
        /// </summary>
        Task IBus.SendLocal(object commandMessage, IDictionary<string, string> optionalHeaders)  => SendLocal(commandMessage, optionalHeaders);
        Task IBus.Send(object commandMessage, IDictionary<string, string> optionalHeaders)  => Send(commandMessage, optionalHeaders);
        Task IBus.DeferLocal(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders)  => DeferLocal(delay, message, optionalHeaders);
        Task IBus.Defer(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders) => Defer(delay, message, optionalHeaders);
        Task IBus.Reply(object replyMessage, IDictionary<string, string> optionalHeaders)  => Reply(replyMessage, optionalHeaders);
        Task IBus.Subscribe<TEvent>()  => Subscribe<TEvent>();
        Task IBus.Subscribe(Type eventType) => Subscribe(eventType);
        Task IBus.Unsubscribe<TEvent>() => Unsubscribe<TEvent>();
        Task IBus.Unsubscribe(Type eventType)  => Unsubscribe(eventType);
        Task IBus.Publish(object eventMessage, IDictionary<string, string> optionalHeaders)  => Publish(eventMessage, optionalHeaders);

        void System.IDisposable.Dispose() => base.Dispose();
    }
}
