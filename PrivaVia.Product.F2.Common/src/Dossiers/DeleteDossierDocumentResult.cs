/*
 * Wraps the CanResult of a dossier-document deletion; the parameterless constructor leaves Result
 * null.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class DeleteDossierDocumentResult
    {
        public CanResult Result { get; set; }
        
        public DeleteDossierDocumentResult() {}

        public DeleteDossierDocumentResult(CanResult result)
        {
            this.Result = result;
        }
    }
}
