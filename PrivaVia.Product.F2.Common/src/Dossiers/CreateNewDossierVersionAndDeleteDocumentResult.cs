/*
 * Bundles the outcome of deleting a dossier document with the resulting dossier; the parameterless
 * constructor leaves both null, and the other stores the given values without null checks.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class CreateNewDossierVersionAndDeleteDocumentResult
    {
        public DeleteDossierDocumentResult DeleteDossierDocumentResult { get; set; }

        public F2Dossier Dossier { get; set; }
        
        public CreateNewDossierVersionAndDeleteDocumentResult() {}

        public CreateNewDossierVersionAndDeleteDocumentResult(DeleteDossierDocumentResult deleteDossierDocumentResult, F2Dossier dossier)
        {
            DeleteDossierDocumentResult = deleteDossierDocumentResult;
            Dossier = dossier;
        }
    }
}
