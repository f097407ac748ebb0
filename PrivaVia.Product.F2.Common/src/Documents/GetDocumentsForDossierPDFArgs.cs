/*
 * Names the dossier node whose documents are gathered for a PDF; the empty constructor leaves the
 * id at zero.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetDocumentsForDossierPDFArgs
    {
        public long DossierNodeId { get; set; }

        public GetDocumentsForDossierPDFArgs()
        {
        }

        public GetDocumentsForDossierPDFArgs(long dossierNodeId)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
