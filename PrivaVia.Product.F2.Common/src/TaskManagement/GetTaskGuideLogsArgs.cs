/*
 * Request arguments naming a case node and the task guide whose logs are wanted.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideLogsArgs
    {
        public long CaseNodeId { get; set; }
        public long TaskGuideId { get; set; }
    }
}
