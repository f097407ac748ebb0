/*
 * Thin service over AttachedDossierHandler. Each of its three methods creates a fresh handler and
 * passes its arguments through unchanged, so attaching, deleting and reading an attached dossier
 * share no state between calls. New attachments are inserted at the top unless another insert
 * position is passed.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class AttachedDossierService
    {
        public void AttachDossierToF2Dossier(long dossierToAttach, long attachToDossierNodeId, bool onlyMetadataPdf,
            NodeHandler.DocumentInsertPosition documentInsertPosition = NodeHandler.DocumentInsertPosition.Top)
        {
            var handler = new AttachedDossierHandler();
            handler.Create(
                dossierToAttach,
                attachToDossierNodeId,
                onlyMetadataPdf,
                documentInsertPosition);            
        }

        public bool DeleteAttachedDossier(long nodeId)
        {
            var handler = new AttachedDossierHandler();
            return handler.Delete(nodeId);
        }

        public Document ReadAttachedDossierDocument(long nodeId)
        {
            var handler = new AttachedDossierHandler();
            return handler.GetAttachedDossierDocument(nodeId);
        }
    }
}
