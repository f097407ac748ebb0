/*
 * Request arguments naming the case node whose task guide is requested.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideArgs
    {
        public long CaseNodeId { get; set; }
    }
}
