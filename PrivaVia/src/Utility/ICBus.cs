/*
 * Asynchronous message bus: send commands normally or locally, publish events, reply, and defer a
 * message by a delay, normally or locally, with each call returning a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrivaVia.Utility
{
   public interface ICBus
   {
      #region Methods

      /// <summary>
      /// Every method takes optional string headers, which default to null when omitted.
      /// </summary>
      Task Defer(System.TimeSpan delay, object message, Dictionary<string, string> optionalHeaders = null);
      Task DeferLocal(System.TimeSpan delay, object message, Dictionary<string, string> optionalHeaders = null);
      Task Publish(object eventMessage, Dictionary<string, string> optionalHeaders = null);
      Task Reply(object replyMessage, Dictionary<string, string> optionalHeaders = null);
      Task Send(object commandMessage, Dictionary<string, string> optionalHeaders = null);
      Task SendLocal(object commandMessage, Dictionary<string, string> optionalHeaders = null);

      #endregion
   }
}
