/*
 * Holds task guide scripts still pending. AddResults takes recursive script execution results
 * together with a map from long keys to case number strings; settable error and dirty-task results
 * sit alongside.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public interface IHavePendingTaskGuideScripts
    {
        List<PendingTaskGuideScript> GetPendingTaskGuideScripts();

        List<TaskGuideScriptErrorsDTO> TaskGuideScriptRecursiveResults { get; set; }

        DirtyTasksResult DirtyTasks { get; set; }

        void AddResults(List<ExecuteTaskGuideScriptRecursiveResult> results, Dictionary<long, string> caseNumbers);
    }
}
