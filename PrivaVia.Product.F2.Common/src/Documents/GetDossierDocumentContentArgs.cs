/*
 * Names the dossier node whose document content is requested.
 */
using PrivaVia.Client;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetDossierDocumentContentArgs
    {
        public long DossierNodeId { get; set; }
    }
}
