/*
 * Identifies the document version to release by node id and version.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class ReleaseDocumentVersionArgs
    {
        public long DocumentNodeId { get; set; }
        public short Version { get; set; }
    }
}
