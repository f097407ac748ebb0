/*
 * Carries a reply-started event as a gateway message, using the event's reply key as its
 * MessageId.
 */
using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.Rebus.Messages;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Messages
{
    public class StartSelfServiceReplyProcessCommand : GatewayMessage<string>
    {
        public SelfServiceReplyProcessStartedEvent ReplyData { get; set; }

        public override string MessageId => ReplyData.ReplyKey;
    }
}
