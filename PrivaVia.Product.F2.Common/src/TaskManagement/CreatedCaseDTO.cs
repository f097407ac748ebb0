/*
 * Describes a created case: its node, an optional related case node, pending scripts as strings,
 * the issuing task's item key, and whether that issuing context suppresses alerts.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class CreatedCaseDTO
    {
        public long CaseNodeId { get; set; }
        public long? RelatedCaseNodeId { get; set; }
        public List<string> PendingScripts { get; set; }
        public string IssuingTaskItemKey { get; set; }
        public bool IssuingContextSuppressesAlerts { get; set; }
        
    }

}
