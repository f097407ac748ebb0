/*
 * Handles a working-document-promoted event by passing the promoted document's node id to
 * PhraseAdministrationService. Events without a promoted document or node id are ignored.
 */
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    class WorkingDocumentPromotedEventHandler : IDomainEventHandler<WorkingDocumentPromotedEvent>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(WorkingDocumentPromotedEventHandler));

        public void Handle(WorkingDocumentPromotedEvent e)
        {
            logger.Debug("Handling WorkingDocumentPromotedEvent");
            
            // The null-conditional operator covers both a missing document and a missing node id.
            if (e.PromotedDocument?.DocumentNodeId == null)
            {
                return;
            }
            var documentNodeId = e.PromotedDocument.DocumentNodeId.Value;
            new PhraseAdministrationService().HandlePhraseDefinitionDocumentChanged(documentNodeId);
        }
    }
}
