/*
 * Handles AnswerDeliveredEvent messages from Rebus by removing the dossier named in the reply from
 * the outbox. The removal runs while impersonating the "System" user, and the handler returns an
 * already completed task.
 */
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.F2.BOMConnector.Messages.InternalMessages;
using Rebus.Handlers;

namespace PrivaVia.Cabinet.Server.Server.BOM
{
    public class BOMReplyHandler : IHandleMessages<AnswerDeliveredEvent>
    {
        public Task Handle(AnswerDeliveredEvent reply)
        {
            using (new CurrentUserImpersonator(EmployeeHandler.GetCompleteUserInfo("System")))
            {
                new DossierLocationService().RemoveDossierFromOutbox(reply.DossierNodeId);
            }
            
            return Task.FromResult(true);
        }
    }
}
