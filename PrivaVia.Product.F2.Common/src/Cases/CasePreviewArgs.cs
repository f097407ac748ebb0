/*
 * Requests preview data for the case with the given node id.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CasePreviewArgs
    {
        public long CaseNodeId { get; set; }
    }
}
