/*
 * Carries the case node id for a task guide update request.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class UpdateTaskGuideArgs
{
    public long CaseNodeId { get; set; }
}
