/*
 * Carries only the node id of the dossier that gets the new document.
 */
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class CreateDossierDocumentArgs
    {
        public long DossierNodeId { get; set; }
    }
}
