/*
 * Carries the item and case node ids for a force-visibility toggle request.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class ToggleForceVisibilityArgs
{
    public long ItemId { get; set; }
    public long CaseNodeId { get; set; }
}
