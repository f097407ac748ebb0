/*
 * Base for results that carry pending task guide scripts. Subclasses say which scripts are
 * pending, and AddResults stores what running them produced.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Functional;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public abstract class PendingTaskGuideScriptsResult : IHavePendingTaskGuideScripts
    {
        public abstract List<PendingTaskGuideScript> GetPendingTaskGuideScripts();
        public List<TaskGuideScriptErrorsDTO> TaskGuideScriptRecursiveResults { get; set; }
        public void AddResults(List<ExecuteTaskGuideScriptRecursiveResult> results, Dictionary<long, string> caseNumbers)
        {
            // Each result's CaseNodeId must be a key in caseNumbers, or the indexer throws. Errors
            // is null when a result has no Result. TaskGuideScriptAborted is true only when Result
            // has an Exception.
            TaskGuideScriptRecursiveResults = results.Select(r => new TaskGuideScriptErrorsDTO {
                CaseNodeId = r.CaseNodeId,
                CaseNumber = caseNumbers[r.CaseNodeId],
                ScriptName = r.ScriptName,
                Errors = r.Result?.GetErrors()?.Select(e => e.Message)?.ToList(),
                TaskGuideScriptAborted = (r.Result?.Exception).IsNotNull(),
                IssuingTaskItemKey = r.IssuingTaskItemKey,
                IssuingContextSuppressesAlerts = r.IssuingContextSuppressesAlerts
            }).ToList();
            DirtyTasks.AddResult(results);
        }

        public DirtyTasksResult DirtyTasks { get; set; } = new DirtyTasksResult();
    }
}
