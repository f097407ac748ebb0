/*
 * Task execution result that adds the self-service list data.
 */
using System.Xml.Serialization;
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteSelfServiceTaskResult : ExecuteTaskResult
    {
        public List<SelfServiceDynamicListDataDTO>? SelfServiceData { get; set; }
    }
}
