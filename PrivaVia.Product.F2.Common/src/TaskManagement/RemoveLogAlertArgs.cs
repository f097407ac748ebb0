/*
 * Names the log alert by Id and the case node it belongs to.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RemoveLogAlertArgs
    {
        public long Id { get; set; }
        public long CaseNodeId { get; set; }
    }
}
