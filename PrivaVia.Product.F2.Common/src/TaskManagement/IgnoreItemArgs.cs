/*
 * Arguments naming an item and its case node for an ignore-item request.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class IgnoreItemArgs
    {
        public long ItemId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
