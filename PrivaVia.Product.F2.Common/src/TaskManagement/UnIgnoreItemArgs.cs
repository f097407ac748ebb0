/*
 * Carries the item and case node ids for an un-ignore request.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class UnIgnoreItemArgs
{
    public long ItemId { get; set; }
    public long CaseNodeId { get; set; }
}
