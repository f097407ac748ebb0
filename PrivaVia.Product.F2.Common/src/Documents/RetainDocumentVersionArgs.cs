/*
 * Identifies a document version to retain, with a comment.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class RetainDocumentVersionArgs
    {
        public long DocumentNodeId { get; set; }
        public short Version { get; set; }
        public string Comment { get; set; }
    }
}
