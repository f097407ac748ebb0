/*
 * Arguments for completing a task in a case; IgnoreRelatedItemActionErrors starts as true unless
 * it is set.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CompleteTaskArgs
{
    public long TaskId { get; set; }
    public bool DisallowEditingCase { get; set; }
    public long CaseNodeId { get; set; }
    public bool SuppressAlerts { get; set; }
    public bool IgnoreRelatedItemActionErrors { get; set; } = true;
}
