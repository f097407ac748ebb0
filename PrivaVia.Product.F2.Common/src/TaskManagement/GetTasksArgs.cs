/*
 * Request arguments naming a task guide, a case node and the tasks to fetch, each referenced by an
 * id and a tag.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTasksArgs
    {
        public long TaskGuideId { get; set; }
        public List<(long TaskId, string TaskTag)> TaskRefs { get; set; }
        public long CaseNodeId { get; set; }
    }
}
