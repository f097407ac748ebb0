/*
 * Turns one task guide script into a list of steps and then runs those steps against one case.
 * CalculateScriptSteps either copies the script's declared steps or runs its F2 or Ruby source and
 * converts each step the run asks for into an ExecuteDefinition. Execute walks the steps and hands
 * each action back to this executor through DoAction. Each per-action method records its result on
 * the shared ExecuteStepResult. Every action call goes through InTransaction, which retries on SQL
 * deadlock and turns a failed result into an exception. All fields are set once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Scripting.F2Script;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.TaskGuideScript;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Assertion;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility.Calculation.Environment;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using PrivaVia.Values;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideScripts
{
    /// <summary>
    /// Executes one task guide script on one case. The steps are the script's Execute elements or,
    /// for a script with source, the steps its run asks for; each action runs through
    /// TaskManagementService in a transaction of its own.
    /// </summary>
    public class TaskExecutor : ITaskExecutor
    {
        /// <summary>
        /// Localizer for the ValidationException messages raised for unknown tasks and actions.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private readonly ScriptDefinition script;
        private readonly long caseNodeId;
        private readonly TaskGuide guide;
        private readonly GuideArgs guideArgs;
        /// <summary>
        /// Passed on to RetryOnSqlDeadlockWithTransaction for every action this executor runs.
        /// </summary>
        private readonly bool startRebusTransactions;
        private readonly TaskManagementService taskManagementService;

        public TaskExecutor(ScriptDefinition script, long caseNodeId, TaskGuide guide, GuideArgs guideArgs, bool startRebusTransactions, TaskManagementService taskManagementService)
        {
            this.script = script;
            this.caseNodeId = caseNodeId;
            this.guide = guide;
            this.guideArgs = guideArgs;
            this.startRebusTransactions = startRebusTransactions;
            this.taskManagementService = taskManagementService;
        }

        public IEnumerable<ScriptStepDefinition> CalculateScriptSteps()
        {
            // A script with no source language uses its declared Steps as they stand, and a null
            // Steps list gives an empty result.
            if (script.SourceLanguage == null)
                return script.Steps.DefaultEmpty().ToList();

            var steps = new List<TaskGuideScriptStep>();
            // F2 scripts pass their F2ScriptSource and every other language passes Source, so a
            // script's source text must sit in the property that matches its language.
            var args = new ScriptArgs(script.SourceLanguage == ScriptLanguageType.F2 ? script.F2ScriptSource : script.Source, script.IncludePartyDetails,
                script.IncludeIdentityReferences, null, null, null, caseNodeId, F2ValueConverterArgs.CreateConverterArgs(guideArgs));
            if (script.SourceLanguage == ScriptLanguageType.F2)
            {
                // The script sees the case (read only), Tasks and Assert; each task method it calls adds a step.
                var f2Env = new F2ScriptEnvironment(new ScriptEntry(ScriptLanguageType.F2, args).BuildEnvironment());
                // ConvertedF2Script, which the call below executes, has to be present before
                // ExecuteScript runs.
                script.AddConvertedF2ScriptIfMissing(F2ScriptTypeEnvironment.ForF2TaskGuideScript(f2Env.GuideIdentifiers, f2Env.TypeConverter, Value.Strict((F2ScriptListType)null)));
                var service = new F2ScriptExecutionService();
                service.ExecuteScript(script.ConvertedF2Script, service.CreateBaseExecutionEnvironment(f2Env.GuideIdentifiers).PushStaticScope(new Dictionary<string, object>
                {
                    ["f2case"] = f2Env.CreateOrLookupF2ScriptCase(f2Env.Case),
                    ["Tasks"] = new F2ScriptTasks(steps),
                    ["Assert"] = new F2ScriptAssert(new ScriptAssertion()),
                }));
            }
            else
            {
                // A Ruby script runs on the registered engine and returns its steps.
                var result = new ScriptEntry(ScriptLanguageType.Ruby, args).RunScript();
                // A failed Ruby run throws with all its errors joined one per line, and it yields
                // no steps.
                if (!result.Success)
                    throw new ValidationException(string.Join("\n", result.Errors));
                // The Ruby output must be a sequence of TaskGuideScriptStep, or the cast throws.
                steps.AddRange((IEnumerable<TaskGuideScriptStep>)result.Output);
            }

            // Both languages end here, so steps made by a script run through Execute in the same
            // way as declared Execute elements.
            return steps.Select(ToExecuteDefinition).ToList();
        }

        /// <summary>
        /// A step that a script's run asked for, as the Execute element that would ask for it.
        /// </summary>
        private static ScriptStepDefinition ToExecuteDefinition(TaskGuideScriptStep step)
        {
            // Actions are added in a fixed order: execute the task, the named actions, delete the
            // reply link, complete, then uncomplete. For example, a step with CompleteTask and
            // ExecuteTask set gets ExecuteTask first and CompleteTask second, whatever order the
            // script called them in.
            var actions = new List<ExecuteActionDefinition>();
            if (step.ExecuteTask)
                actions.Add(new ExecuteTaskDefinition());
            actions.AddRange(step.ExecuteActions.Select(name => new ExecuteActionTaskActionDefinition { ActionName = name }));
            if (step.DeleteReplyLink)
                actions.Add(new DeleteReplyLinkDefinition());
            if (step.CompleteTask)
                actions.Add(new CompleteTaskDefinition());
            if (step.UncompleteTask)
                actions.Add(new UnCompleteTaskDefinition());
            return new ExecuteDefinition { ItemKey = step.ItemKey, IgnoreErrors = step.IgnoreErrors, Actions = actions };
        }

        /// <summary>
        /// An action that fails ends the script, unless its step ignores errors; a deadlock always ends it.
        /// </summary>
        public ExecuteTaskGuideScriptResult Execute(IEnumerable<ScriptStepDefinition> steps)
        {
            var result = new ExecuteTaskGuideScriptResult { Name = script.Name, IgnoreErrors = script.IgnoreErrors, Results = new List<ExecuteStepResult>() };
            // Steps that are not ExecuteDefinition are skipped and leave no result.
            foreach (var step in steps.OfType<ExecuteDefinition>())
            {
                var stepResult = new ExecuteStepResult(step.IgnoreErrors);
                // The step result is added before its actions run, so an early return still
                // reports this step with the action results gathered so far.
                result.Results.Add(stepResult);
                foreach (var action in step.Actions.DefaultEmpty())
                {
                    try
                    {
                        // The task id is passed as null, so each action looks up its task by the
                        // step's ItemKey within this guide.
                        action.DoAction(null, step.ItemKey, stepResult, this);
                    }
                    catch (Exception ex)
                    {
                        // Any exception becomes the action's result here. That includes an
                        // exception from InTransaction, in which case the action method adds no
                        // result of its own.
                        stepResult.Results.Add(new ExceptionStepActionResult { ItemKey = step.ItemKey, IgnoreErrors = action.IgnoreErrors, Exception = ex });
                    }

                    // The action methods below add one result after a successful call, and the
                    // catch adds one on failure, so Last is this action's result.
                    var actionResult = stepResult.Results.Last();
                    // Whether to stop depends on the step's IgnoreErrors; the action's own
                    // IgnoreErrors is only recorded. For example, a failed action in a step that
                    // ignores errors moves on to the next action unless its exception counts as a
                    // hard error.
                    if (!actionResult.IsOk && (!step.IgnoreErrors || (actionResult as ExceptionStepActionResult)?.IsHardError() == true))
                        return result;
                }
            }
            return result;
        }

        public ICheckTransactionalComplete CompleteTaskAction(long? taskId, string itemKey, CompleteTaskDefinition completeTask, ExecuteStepResult stepResult)
        {
            // GetTask runs inside the transaction, so an unknown task throws there and reaches
            // Execute's catch as an exception result.
            var result = InTransaction("CompleteTask", () => taskManagementService.CompleteTask(new CompleteTaskArgs { CaseNodeId = caseNodeId, TaskId = GetTask(taskId, itemKey).Id }));
            stepResult.Results.Add(new ExecuteCompleteTaskActionResult { ItemKey = itemKey, IgnoreErrors = completeTask.IgnoreErrors, Result = result });
            return result;
        }

        public ICheckTransactionalComplete UnCompleteTaskAction(long? taskId, string itemKey, UnCompleteTaskDefinition unCompleteTask, ExecuteStepResult stepResult)
        {
            // Uncompleting reuses CompleteTaskArgs and the complete-task result type, and
            // IsComplete false tells the two apart.
            var result = InTransaction("UncompleteTask", () => taskManagementService.UnCompleteTask(new CompleteTaskArgs { CaseNodeId = caseNodeId, TaskId = GetTask(taskId, itemKey).Id }));
            stepResult.Results.Add(new ExecuteCompleteTaskActionResult { ItemKey = itemKey, IgnoreErrors = unCompleteTask.IgnoreErrors, Result = result, IsComplete = false });
            return result;
        }

        public ICheckTransactionalComplete ExecuteTaskAction(long? taskId, string itemKey, ExecuteTaskDefinition executeTask, ExecuteStepResult stepResult)
        {
            var result = InTransaction("ExecuteTask", () => taskManagementService.ExecuteTask(new ExecuteTaskArgs { CaseNodeId = caseNodeId, TaskId = GetTask(taskId, itemKey).Id }));
            stepResult.Results.Add(new ExecuteExecuteTaskActionResult { ItemKey = itemKey, IgnoreErrors = executeTask.IgnoreErrors, Result = result });
            return result;
        }

        public ICheckTransactionalComplete ExecuteActionTaskAction(long? taskId, string taskItemKey, ExecuteActionTaskActionDefinition executeAction, ExecuteStepResult stepResult)
        {
            var result = InTransaction(executeAction.ActionName, () =>
            {
                var task = GetTask(taskId, taskItemKey);
                // A web push task's actions are named by their key, the other actions by their name.
                var action = new TaskBaseActionHandler().GetActionsForTask(task.Id, null).FirstOrDefault(a => (task is WebPushTask && a is WebPushAction w ? w.Key : a.Name) == executeAction.ActionName)
                    ?? throw new ValidationException(_("Unknown action '{0}' in task '{1}'.", executeAction.ActionName, taskItemKey));
                // The two web push flags make TaskAction load the task and the action as the
                // matching types.
                return taskManagementService.TaskAction(new TaskActionArgs
                {
                    CaseNodeId = caseNodeId, TaskId = task.Id, Id = action.Id, IsWebPushTask = task is WebPushTask, IsWebPushAction = action is WebPushAction
                });
            });
            stepResult.Results.Add(new ExecuteActionTaskActionResult { ItemKey = taskItemKey, IgnoreErrors = executeAction.IgnoreErrors, Name = executeAction.ActionName, Result = result });
            return result;
        }

        public ICheckTransactionalComplete DeleteReplyLinkAction(long? taskId, string itemKey, DeleteReplyLinkDefinition deleteReplyLink, ExecuteStepResult stepResult)
        {
            var result = InTransaction("DeleteReplyLink", () => taskManagementService.DeleteReplyProcess(new DeleteReplyProcessArgs { CaseNodeId = caseNodeId, TaskId = GetTask(taskId, itemKey).Id }));
            // Only the error messages of the delete are kept in the step result, not the result
            // object itself.
            stepResult.Results.Add(new ExecuteDeleteReplyLinkResult
            {
                ItemKey = itemKey, IgnoreErrors = deleteReplyLink.IgnoreErrors, Errors = result.GetErrorMessages().Select(m => new MessageWithIgnored(m, false)).ToList()
            });
            return result;
        }

        private Task GetTask(long? taskId, string itemKey)
        {
            var taskHandler = new TaskHandler(TaskTypeMetaManager.AllEntityTypes);
            // A given task id takes precedence; otherwise the task is found by item key in this
            // guide, and a missing task throws in either case.
            return (taskId.HasValue ? taskHandler.GetTask(taskId.Value) : taskHandler.GetTaskForTaskGuide(guide.Id, itemKey))
                ?? throw new ValidationException(_("Unknown task '{0}' in task guide '{1}'.", itemKey, guide.TaskGuideKey));
        }

        /// <summary>
        /// With transactional task execution, an action whose related actions failed throws, so that
        /// its transaction is rolled back; the message names the action by actionName.
        /// </summary>
        private T InTransaction<T>(string actionName, Func<T> call) where T : ICheckTransactionalComplete
        {
            // The result is assigned inside the retried block, so after a deadlock retry it holds
            // the value from the last attempt.
            T result = default;
            taskManagementService.RetryOnSqlDeadlockWithTransaction(() =>
            {
                result = call();
                // The check runs inside the retried block, so every attempt is checked, and a
                // failure leaves through the exception instead of the return below.
                CheckTransactionalCompleteHelper.ThrowOnError(result, actionName);
            }, startRebusTransactions, $"Task guide script '{script.Name}' on case with nodeid '{caseNodeId}' failed.");
            // This is reached only when the last attempt passed the check, so callers see a result
            // with no transactional errors.
            return result;
        }
    }
}
