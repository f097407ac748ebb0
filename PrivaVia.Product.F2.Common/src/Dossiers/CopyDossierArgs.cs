/*
 * Adds to the new-dossier arguments the source dossier id and whether documents and metadata are
 * copied.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class CopyDossierArgs : CreateNewDossierArgs
    {
        public long DossierNodeId { get; set; }
        public bool CopyDocument { get; set; }
        public bool CopyMetadata { get; set; }
    }
}
