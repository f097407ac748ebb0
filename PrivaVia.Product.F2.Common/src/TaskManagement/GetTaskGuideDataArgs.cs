/*
 * Request arguments naming the case node whose task guide data is requested.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideDataArgs
    {
        public long CaseNodeId { get; set; }
    }
}
