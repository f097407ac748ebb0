/*
 * Carries the log entries whose alerts were removed by a remove-log-alert request.
 */
using System.Collections.Generic;
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RemoveLogAlertResult
    {
        public RemoveLogAlertResult()
        {
            
        }

        public List<ActionLogEntryDTO> LogsWithRemovedAlerts { get; set; }
    }
}
