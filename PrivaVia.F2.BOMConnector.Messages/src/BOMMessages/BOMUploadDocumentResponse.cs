/*
 * Upload reply that returns both the F2 and BOM document URLs for a matter node, plus a failure
 * flag.
 */
namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMUploadDocumentResponse : IHasError
    {
        public long MatterNodeId { get; set; }
        public string F2DocumentUrl { get; set; }
        public string BOMDocumentUrl { get; set; }

        public bool HasError { get; set; }
    }
}
