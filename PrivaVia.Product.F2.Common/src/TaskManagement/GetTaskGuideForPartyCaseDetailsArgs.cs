/*
 * Request arguments naming the case node for a party case details task guide.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideForPartyCaseDetailsArgs
    {
        public long CaseNodeId { get; set; }
    }
}
