/*
 * Carries errors from a task guide script run, with the case, the issuing task and whether alerts
 * are suppressed, and builds one message from them.
 */
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskGuideScriptErrorsDTO
    {
        public bool TaskGuideScriptAborted { get; set; }
        public long CaseNodeId { get; set; }

        public string IssuingTaskItemKey { get; set; }
        public bool IssuingContextSuppressesAlerts { get; set; }

        public string CaseNumber { get; set; }
        public string ScriptName { get; set; }

        public List<string> Errors { get; set; }

        /// <summary>
        /// Chooses one of four templates. The case number is included when showCaseNumber is true,
        /// and the first error is appended only when the script aborted and Errors is not
        /// IsNullOrEmpty. For example, an abort with errors ["x"] and showCaseNumber false passes
        /// the "'{0}'. {1}" template with ScriptName and "x".
        /// </summary>
        public string ErrorMessage(bool showCaseNumber)
        {
            return showCaseNumber ?
                (TaskGuideScriptAborted && !Errors.IsNullOrEmpty() ? TaskGuideUtility.Serialize("Errors when executing script '{0}' in case '{1}'. {2}", "", ScriptName, CaseNumber, Errors[0]) : TaskGuideUtility.Serialize("Errors when executing script '{0}' in case '{1}'.", "", ScriptName, CaseNumber))
                :
                (TaskGuideScriptAborted && !Errors.IsNullOrEmpty() ? TaskGuideUtility.Serialize("Errors when executing script '{0}'. {1}", "", ScriptName, Errors[0]) : TaskGuideUtility.Serialize("Errors when executing script '{0}'.", "", ScriptName));
        }
    }
}
