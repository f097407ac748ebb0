/*
 * Contract for running a task-guide script step by step. Each step method takes an optional task
 * id, an item key, that step's definition and a step result, and returns an
 * ICheckTransactionalComplete. CalculateScriptSteps yields the same step type that Execute
 * accepts, so its output can be passed straight to Execute.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public interface ITaskExecutor
    {
        ICheckTransactionalComplete CompleteTaskAction(long? taskId, string itemKey, CompleteTaskDefinition completeTask, ExecuteStepResult stepResult);
        ICheckTransactionalComplete UnCompleteTaskAction(long? taskId, string itemKey, UnCompleteTaskDefinition unCompleteTask, ExecuteStepResult stepResult);
        ICheckTransactionalComplete ExecuteTaskAction(long? taskId, string itemKey, ExecuteTaskDefinition executeTask, ExecuteStepResult stepResult);
        ICheckTransactionalComplete ExecuteActionTaskAction(long? taskId, string taskItemKey, ExecuteActionTaskActionDefinition executeAction, ExecuteStepResult stepResult);
        ICheckTransactionalComplete DeleteReplyLinkAction(long? taskId, string itemKey, DeleteReplyLinkDefinition deleteReplyLink, ExecuteStepResult stepResult);

        IEnumerable<ScriptStepDefinition> CalculateScriptSteps();
        ExecuteTaskGuideScriptResult Execute(IEnumerable<ScriptStepDefinition> steps);
    }

    /// <summary>
    /// None is the first member, so it is the value of any field of this type that is never
    /// assigned.
    /// </summary>
    public enum PartyValueActionEnum
    {
        None,
        Copy,
    }
}
