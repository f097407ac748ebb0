/*
 * Plain data holder that pairs a document node id with a dossier node id.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
  public class AttachDocumentPDFToDossierArgs
  {
    public long DocumentNodeId { get; set; }
    public long DossierNodeId { get; set; }
  }
}
