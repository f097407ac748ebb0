/*
 * Arguments for running one named task guide script on a case node, including the issuing task and
 * whether that context suppresses alerts.
 */
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteTaskGuideScriptArgs
    {
        // ***** MISC ***** //
        public long CaseNodeId { get; set; }
        public string Name { get; set; }
        public bool StartRebusTransaction { get; set; }
        public string IssuingTaskItemKey { get; set; }
        public bool IssuingContextSuppressesAlerts { get; set; }
        // *****        ***** //

        public ExecuteTaskGuideScriptArgs()
        {
            // A Rebus transaction is started by default; callers must switch it off explicitly.
            StartRebusTransaction = true;
        }
    }
}
