/*
 * Names the case node whose log alerts are all to be removed.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RemoveAllLogAlertsArgs
    {
        public long CaseNodeId { get; set; }
    }
}
