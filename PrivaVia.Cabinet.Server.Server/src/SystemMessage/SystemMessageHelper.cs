/*
 * Notifies SignalR listeners that a system message was raised by publishing a
 * SystemMessageRaisedMessage on the bus, then marks the message as sent and stores it through the
 * given handler. The two entry points differ only in how they publish: one uses the synchronous
 * bus, the other awaits an ordinary publish. Marking comes after publishing, so a publish that
 * throws leaves SentToSignalR false, and GetNewSystemMessagesForPush still returns the message.
 */
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.SystemMessage;
using PrivaVia.F2.SignalRMessages.SystemMessages;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.SystemMessage
{
    using SystemMessage = PrivaVia.Product.F2.Common.SystemMessage.SystemMessage;

    public static class SystemMessageHelper
    {
        #region Properties

        /// <summary>
        /// The bus is resolved from the container on every access rather than held.
        /// </summary>
        private static IBus Bus => ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        #endregion

        #region Common Methods

        public static void RaiseSystemMessageWithSignalR(SystemMessage systemMessage, SystemMessageHandler handler, string originatingClientHash)
        {
            var msg = new SystemMessageRaisedMessage(systemMessage.Id, originatingClientHash);
            Bus.Advanced.SyncBus.Publish(msg);  //Must be sync loopback publish

            ActOnRaisedMessage(systemMessage, handler);
        }

        public static async void RaiseAsyncSystemMessageWithSignalR(SystemMessage systemMessage, SystemMessageHandler handler, string originatingClientHash)
        {
            var msg = new SystemMessageRaisedMessage(systemMessage.Id, originatingClientHash);
            await Bus.Publish(msg);

            ActOnRaisedMessage(systemMessage, handler);
        }

        private static void ActOnRaisedMessage(SystemMessage systemMessage, SystemMessageHandler handler)
        {
            systemMessage.SentToSignalR = true;
            handler.UpdateSystemMessage(systemMessage);
        }
        #endregion Common Methods
    }
}
