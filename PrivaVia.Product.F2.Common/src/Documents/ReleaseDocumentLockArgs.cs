/*
 * Names the document node whose lock is released; the empty constructor leaves the id at zero.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class ReleaseDocumentLockArgs
    {
        public long DocumentNodeId { get; set; }
        public ReleaseDocumentLockArgs()
        {

        }
        public ReleaseDocumentLockArgs(long documentNodeId)
        {
            DocumentNodeId = documentNodeId;
        }
    }
}
