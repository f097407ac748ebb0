/*
 * Synchronous form of ICBus: the same calls as void methods, except that it has no DeferLocal.
 */
using System.Collections.Generic;

namespace PrivaVia.Utility
{
   public interface ICSyncBus
   {
      #region Methods

      /// <summary>
      /// optionalHeaders defaults to null on every method.
      /// </summary>
      void Defer(System.TimeSpan delay, object message, Dictionary<string, string> optionalHeaders = null);
      void Publish(object eventMessage, Dictionary<string, string> optionalHeaders = null);
      void Reply(object replyMessage, Dictionary<string, string> optionalHeaders = null);
      void Send(object commandMessage, Dictionary<string, string> optionalHeaders = null);
      void SendLocal(object commandMessage, Dictionary<string, string> optionalHeaders = null);

      #endregion
   }
}
