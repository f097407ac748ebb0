/*
 * Carries the task guide log entries returned when removing all log alerts.
 */
using System.Collections.Generic;
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RemoveAllLogAlertsResult
    {
        public List<ActionLogEntryDTO> TaskGuideLogs { get; set; }
    }
}
