/*
 * Carries optional task and action ids plus a case node id for a web push update.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class UpdateWebPushArgs
{
    public long? TaskId { get; set; }

    public long? ActionId { get; set; }

    public long CaseNodeId { get; set; }
}
