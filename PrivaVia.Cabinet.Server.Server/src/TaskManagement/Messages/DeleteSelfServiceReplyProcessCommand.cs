/*
 * Carries a reply-deleted event as a gateway message whose MessageId is the event's reply key.
 */
using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.Rebus.Messages;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Messages
{
    public class DeleteSelfServiceReplyProcessCommand : GatewayMessage<string>
    {
        public SelfServiceReplyProcessDeletedEvent ReplyData { get; set; }

        public override string MessageId => ReplyData.ReplyKey;
    }
}
