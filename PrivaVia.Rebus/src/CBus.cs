/*
 * Wraps a Rebus IBus and ISyncBus behind ICBus and ICSyncBus so that every send, publish, reply
 * and defer first checks the Rebus.DisableSending setting from RebusAppSettings. When the setting
 * is true the call is dropped. The async wrapper hands back an already completed task and the sync
 * wrapper returns at once, so callers see success and no message leaves the process. When the
 * setting is false, each call goes straight to the wrapped bus with the same arguments and
 * headers. The setting is read again on every call rather than once at construction.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PrivaVia.Utility;

using Rebus.Bus;
using Rebus.Bus.Advanced;
using Rebus.Handlers;

namespace PrivaVia.Rebus
{
    // These are extended and added for DI. Use ICBus internally for support in tests and dependency injection.
    #region Rebus Overrides

    public partial class CBus : ICBus
    {
        /// <summary>
        /// The wrapped Rebus bus, set once in the constructor and used by every forwarded call.
        /// </summary>
        private IBus Bus { get; }

        public CBus(IBus bus)
        {
            Bus = bus;
        }

        public Task Defer(System.TimeSpan delay, object message, Dictionary<string, string> optionalHeaders = null)
        {
            // Returning Task.CompletedTask rather than null keeps callers that await the result
            // working while sending is disabled; the delay, message and headers are then ignored.
            return RebusAppSettings.DisableSending.Value
                ? Task.CompletedTask
                : Bus.Defer(delay, message, optionalHeaders);
        }

        public Task DeferLocal(System.TimeSpan delay, object message, Dictionary<string, string> optionalHeaders = null)
        {
            return RebusAppSettings.DisableSending.Value
                ? Task.CompletedTask
                : Bus.DeferLocal(delay, message, optionalHeaders);
        }

        public Task Publish(object eventMessage, Dictionary<string, string> optionalHeaders = null)
        {
            return RebusAppSettings.DisableSending.Value
                ? Task.CompletedTask
                : Bus.Publish(eventMessage, optionalHeaders);
        }

        public Task Reply(object replyMessage, Dictionary<string, string> optionalHeaders = null)
        {
            return RebusAppSettings.DisableSending.Value
                ? Task.CompletedTask
                : Bus.Reply(replyMessage, optionalHeaders);
        }

        public Task Send(object commandMessage, Dictionary<string, string> optionalHeaders = null)
        {
            return RebusAppSettings.DisableSending.Value
                ? Task.CompletedTask
                : Bus.Send(commandMessage, optionalHeaders);
        }

        public Task SendLocal(object commandMessage, Dictionary<string, string> optionalHeaders = null)
        {
            return RebusAppSettings.DisableSending.Value
                ? Task.CompletedTask
                : Bus.SendLocal(commandMessage, optionalHeaders);
        }
    }

    public partial class CSyncBus : ICSyncBus
    {
        /// <summary>
        /// The synchronous Rebus bus that the void methods forward to.
        /// </summary>
        private ISyncBus Bus { get; }

        public CSyncBus(ISyncBus bus)
        {
            Bus = bus;
        }

        public void Defer(System.TimeSpan delay, object message, Dictionary<string, string> optionalHeaders = null)
        {
            // Every method repeats this guard: with DisableSending true, the message and headers
            // are discarded without an error.
            if (RebusAppSettings.DisableSending.Value)
            {
                return;
            }
            Bus.Defer(delay, message, optionalHeaders);
        }

        public void Publish(object eventMessage, Dictionary<string, string> optionalHeaders = null)
        {
            if (RebusAppSettings.DisableSending.Value)
            {
                return;
            }
            Bus.Publish(eventMessage, optionalHeaders);
        }

        public void Reply(object replyMessage, Dictionary<string, string> optionalHeaders = null)
        {
            if (RebusAppSettings.DisableSending.Value)
            {
                return;
            }
            Bus.Reply(replyMessage, optionalHeaders);
        }

        public void Send(object commandMessage, Dictionary<string, string> optionalHeaders = null)
        {
            if (RebusAppSettings.DisableSending.Value)
            {
                return;
            }
            Bus.Send(commandMessage, optionalHeaders);
        }

        public void SendLocal(object commandMessage, Dictionary<string, string> optionalHeaders = null)
        {
            if (RebusAppSettings.DisableSending.Value)
            {
                return;
            }
            Bus.SendLocal(commandMessage, optionalHeaders);
        }
    }

    #endregion Rebus Overrides
}
