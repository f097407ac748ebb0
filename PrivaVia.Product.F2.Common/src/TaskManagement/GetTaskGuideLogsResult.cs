/*
 * Result holding the action log entries returned for a task guide.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideLogsResult
    {
        public List<ActionLogEntryDTO> Logs { get; set; }
    }
}
