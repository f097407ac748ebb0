/*
 * Turns self-service reply started and deleted events into the matching start and delete commands.
 * Each event is wrapped unchanged as the command's ReplyData and sent on the bus supplied through
 * the Bus property.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.F2.Messages.TaskManagement;

using System.Threading.Tasks;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement.MessageHandlers
{
    using Task = System.Threading.Tasks.Task;
    public class SelfServiceReplyProcessEventHandler : global::Rebus.Handlers.IHandleMessages<SelfServiceReplyProcessStartedEvent>,
                                                       global::Rebus.Handlers.IHandleMessages<SelfServiceReplyProcessDeletedEvent>
    {
        /// <summary>
        /// Must be set before either Handle method runs, because both of them call Send on it.
        /// </summary>
        public global::Rebus.Bus.IBus Bus { get; set; }

        public async Task Handle(SelfServiceReplyProcessStartedEvent message)
        {
            var startCmd = new StartSelfServiceReplyProcessCommand() { ReplyData = message };
            await Bus.Send(startCmd);
        }

        public async Task Handle(SelfServiceReplyProcessDeletedEvent message)
        {
            var deleteCmd = new DeleteSelfServiceReplyProcessCommand() { ReplyData = message };
            await Bus.Send(deleteCmd);
        }
    }
}
