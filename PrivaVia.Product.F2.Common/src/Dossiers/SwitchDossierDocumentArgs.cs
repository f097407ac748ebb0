/*
 * Holds replacement content and its file extension for a document in the given dossier.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class SwitchDossierDocumentArgs
    {
        public long DossierNodeId { get; set; }
        public string Content { get; set; }
        public string FileExtension { get; set; }
    }
}
