/*
 * Names the dossier, by title and node id, for a PDF request.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class GetF2ManagerPdfArgs
    {
        public string DossierTitle { get; set; }
        public long DossierNodeId { get; set; }
    }
}
