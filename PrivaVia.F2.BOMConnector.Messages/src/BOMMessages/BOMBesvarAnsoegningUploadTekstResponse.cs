/*
 * Text-upload reply: the matter node id, the resulting BOM document URL and a failure flag.
 */
namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMBesvarAnsoegningUploadTekstResponse : IHasError
    {
        public long MatterNodeId { get; set; }
        public string BOMDocumentUrl { get; set; }

        public bool HasError { get; set; }
    }
}
