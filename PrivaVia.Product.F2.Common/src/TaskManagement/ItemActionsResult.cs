/*
 * Collects the outcome of running item actions: per-node errors, created cases, task guide scripts
 * to run, and dirty task keys. Empty builds an instance with every list empty, so later code can
 * add to them without null checks. In transactional execution, GetPendingTaskGuideScripts returns
 * nothing once any error is recorded. Otherwise it returns the queued scripts, then one entry per
 * pending script of each created case, tagged with that case's node id and issuing task.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Functional;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ItemActionsResult : ICheckTransactionalComplete
    {
        public List<RelatedItemActionErrorsForNodeDTO> Errors { get; set; }
        public List<CreatedCaseDTO> CreatedCases { get; set; }
        public List<PendingTaskGuideScript> TaskGuideScriptActions { get; set; }
        public bool HasExecutedAny { get; set; }
        public List<string> DirtyTasks { get; set; }

        public static ItemActionsResult Empty(bool transactionalTaskExecution)
        {
            return new ItemActionsResult {
                Errors = new List<RelatedItemActionErrorsForNodeDTO>(),
                CreatedCases = new List<CreatedCaseDTO>(),
                TaskGuideScriptActions = new List<PendingTaskGuideScript>(),
                HasExecutedAny = false,
                TransactionalTaskExecution = transactionalTaskExecution,
                DirtyTasks = new List<string>()
            };
        }

        public List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            var pendingTaskGuideScripts = TransactionalTaskExecution && !TransactionalComplete()
                ? new List<PendingTaskGuideScript>()
                : TaskGuideScriptActions.Concat(
                    CreatedCases.SelectMany(cc => cc.PendingScripts.Select(ps => new PendingTaskGuideScript(cc.CaseNodeId, ps, cc.IssuingTaskItemKey, cc.IssuingContextSuppressesAlerts))))
                    .ToList();
            return pendingTaskGuideScripts;
        }

        public bool TransactionalTaskExecution { get; set; }

        public bool TransactionalComplete()
        {
            // Complete means no errors were recorded.
            return !Errors.Any();
        }

        public IEnumerable<string> GetErrorMessages()
        {
            return Errors.SelectMany(e => e.Messages);
        }
    }
}
