/*
 * Result holding the task objects returned for a task request.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTasksResult
    {
        public List<TaskDTO> Tasks { get; set; }
    }
}
