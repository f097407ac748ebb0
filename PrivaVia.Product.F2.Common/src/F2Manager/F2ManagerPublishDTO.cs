
/*
 * Holds two mass-operation ids, one for copying documents and one for publishing.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerPublishDTO
    {
        public long MassOperationIdForDocumentCopying { get; set; }
        public long MassOperationIdForPublishing { get; set; }
    }
}
