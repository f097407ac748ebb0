/*
 * Same data as ReleaseDocumentLockArgs in a separate type for Office documents; the node id is
 * passed to the base.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class ReleaseOfficeDocumentLockArgs : ReleaseDocumentLockArgs
    {
        public ReleaseOfficeDocumentLockArgs()
        {

        }

        public ReleaseOfficeDocumentLockArgs(long documentNodeId) : base(documentNodeId)
        {
        }
    }
}
