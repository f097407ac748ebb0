/*
 * Identifies one document version by node id and version number.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetDocumentVersionArgs
    {
        public long DocumentNodeId { get; set; }
        public short DocumentVersion { get; set; }
    }
}
