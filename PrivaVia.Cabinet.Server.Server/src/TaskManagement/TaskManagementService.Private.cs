/*
 * Runs task guide scripts and maintains the task guide data around them. Scripts run from a FIFO
 * queue, and any scripts a run produces are appended to that queue. A cap derived from an app
 * setting stops runaway recursion. Each script's source is loaded inside a deadlock-retrying
 * transaction, run through a freshly built executor, and written to the archive log. The same part
 * also deletes reply processes, debug-runs a single Ruby item action, loads tasks with chosen sets
 * of related data through one populate routine, and checks guide visibility against the current
 * user's party tree path, which is cached per service instance. The retry helpers all funnel into
 * one async method that optionally opens a Rebus sync transaction around a database transaction.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;


using PrivaVia.APM;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;

using PrivaVia.Rebus;

using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using CuttingEdge.Conditions;




using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Scripting.IronRuby;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideScripts;
using TaskGuideUtility = PrivaVia.Product.F2.Common.TaskManagement.TaskGuideUtility;
using PrivaVia.Cabinet.Server.Server.Instance;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Database;



namespace PrivaVia.Cabinet.Server.Server.TaskManagement;

public partial class TaskManagementService
{

    /// <summary>
    /// Execute multiple task guide scripts, including new scripts produced recursively, as requested via F2.TaskManagement.StartProcess.
    /// Note that new IDbConnection-s are created per script, also subsequently produced scripts.
    /// </summary>
    private List<ExecuteTaskGuideScriptRecursiveResult> ExecuteTaskGuideScripts_Protected(ExecuteTaskGuideScriptsArgs args)
    {
        // Collects one entry per script that was run, plus at most one entry for the script
        // stopped by the recursion alert, in the order they were processed.
        var scriptsRecursive = new List<ExecuteTaskGuideScriptRecursiveResult>();
        int maxNumberOfExtraScriptRequests = TaskManagementAppSettings.MaxNumberOfExtraTaskGuideScriptRequests;
        // The queue is seeded with the requested scripts in argument order. Because it is FIFO,
        // scripts produced by a run are processed breadth-first, after everything queued before
        // them.
        Queue<PendingTaskGuideScript> scriptsPending =
            new Queue<PendingTaskGuideScript>(args.ScriptArgs.Select(a =>
                new PendingTaskGuideScript(a.CaseNodeId,
                    a.Name, a.IssuingTaskItemKey, a.IssuingContextSuppressesAlerts)));
        // Total budget is the number of requested scripts times (extra allowance + 1). For
        // example, 2 requested scripts with a setting of 3 gives 2 * 4 = 8.
        int alertLimit = args.ScriptArgs.Count * (maxNumberOfExtraScriptRequests + 1);
        int count = 0;
        while (scriptsPending.Any())
        {
            PendingTaskGuideScript scriptPending = scriptsPending.Dequeue();
            // Neither term includes the script just dequeued. With a limit of 8, count = 6 and 3
            // still pending gives 9 > 8, so the alert fires before that script runs.
            if (count + scriptsPending.Count > alertLimit) // alert for possible recursive issue, scripts has been running a long time
            {
                Logger.Error($"Alert for possible infinite recursion during task guide script execution. Context: {args.ContextDisplayOnError}. Please contact the task guide administrator.\n" +
                    $"Number of scripts already executed in this context: {count}. Number of pending scripts: {scriptsPending.Count}.\n" +
                    $"The calculated limit on the total number of task guide scripts to run: {alertLimit}. DBAppSetting 'MaxNumberOfExtraTaskGuideScriptRequests' for max number of extra generated scripts caused by one script: {maxNumberOfExtraScriptRequests}.\n" +
                    $"The following task guide scripts are skipped (may alternatively be executed via F2-REST):\n" +
                    string.Join("\n", scriptsPending.Select(ps => $"  Case node id = {ps.CaseNodeId}, script = {ps.ScriptName}")));
                // Only the dequeued script gets a failure entry in the results; the remaining
                // pending scripts appear only in the log message above.
                scriptsRecursive.Add(
                    new ExecuteTaskGuideScriptRecursiveResult(scriptPending.CaseNodeId, scriptPending.ScriptName, scriptPending.IssuingTaskItemKey,
                        scriptPending.IssuingContextSuppressesAlerts,
                        new ExecuteTaskGuideScriptResult()
                        {
                            Name = scriptPending.ScriptName,
                            Exception = new Exception(_("Alert for possible infinite recursion during task guide script execution. The execution is terminated and thereby only partly completed.")),
                            Results = null
                        }));
                // Leaves the rest of the queue unexecuted, so the returned list reflects a partly
                // completed run.
                break; // done
            }

            // Every script after the first dequeued one is logged at debug level, whether it was
            // requested or produced by another script.
            if (count > 0)
                Logger.Debug($"Executing new task guide script '{scriptPending.ScriptName}' on case node id {scriptPending.CaseNodeId}");
            ExecuteTaskGuideScriptResult result;
            try
            {
                // Each script runs in its own APM span, tagged with the script name and case node
                // id.
                using (APMGlobal.ExecuteInAPMSpan("ExecuteTaskGuideScript", "script", ("Script", scriptPending.ScriptName), ("CaseNodeId", scriptPending.CaseNodeId.ToString())))
                {
                    // Every script gets its own ExecuteOneTaskGuideScript call and therefore its
                    // own transactions; the caller's Rebus choice is passed on unchanged.
                    result = ExecuteOneTaskGuideScript(new ExecuteTaskGuideScriptArgs()
                    {
                        CaseNodeId = scriptPending.CaseNodeId,
                        Name = scriptPending.ScriptName,
                        IssuingTaskItemKey = scriptPending.IssuingTaskItemKey,
                        IssuingContextSuppressesAlerts = scriptPending.IssuingContextSuppressesAlerts,
                        StartRebusTransaction = args.StartRebusTransaction
                    });
                }
            }
            catch (Exception ex)
            {
                // Only a failure of the very first script is rethrown, and only when the caller
                // asked for retry. A failure in any later script is turned into a result so the
                // remaining queue keeps running.
                if (count == 0 && args.ThrowExceptionForRetry) throw;
                result = new ExecuteTaskGuideScriptResult()
                {
                    Name = scriptPending.ScriptName,
                    Exception = ex,
                    Results = null
                };
            }
            // The entry is recorded whether the script succeeded or failed.
            scriptsRecursive.Add(new ExecuteTaskGuideScriptRecursiveResult(scriptPending.CaseNodeId,
                scriptPending.ScriptName, scriptPending.IssuingTaskItemKey, scriptPending.IssuingContextSuppressesAlerts,
                result));
            // implicitly invoked recursive scripts (commonly from 'raiseAlert')
            List<PendingTaskGuideScript> scriptsChild = result.GetPendingTaskGuideScripts();
            // Children are appended to the back of the queue, so they run after all scripts
            // already waiting.
            foreach (PendingTaskGuideScript scriptChild in scriptsChild)
            {
                scriptsPending.Enqueue(new PendingTaskGuideScript(scriptChild.CaseNodeId,
                    scriptChild.ScriptName, scriptChild.IssuingTaskItemKey, scriptChild.IssuingContextSuppressesAlerts));
            }
            // Counts only scripts that were actually attempted; the alert path exits before
            // reaching this.
            ++count;
        }
        return scriptsRecursive;
    }

    /// <summary>
    /// Deletes the reply processes of a self-service task. It checks the case and the task, loads
    /// the task fully as a SelfServiceTask, lets the task delete the processes, and returns the
    /// instance id and the task's item key.
    /// </summary>
    public DeleteReplyProcessResult DeleteReplyProcess(DeleteReplyProcessArgs args)
    {
        Condition.Requires(args).IsNotNull();
        long caseNodeId = args.CaseNodeId;

        // The case check runs before the task check, so an unusable case fails before the task is
        // even looked up.
        CheckCaseForOperation(caseNodeId);

        CheckValidTask(caseNodeId, args.TaskId, out TaskGuideInstance taskGuideInstance, out TaskGuideItem taskGuideItem);

        // Load Task and inject VarCalculator
        var infoFields = TaskGuideFieldsService.GetInfoFieldsFromTaskGuideId(taskGuideInstance.TaskGuideId);
        // Lazy, so the variable calculation environment is only built if loading the task actually
        // needs it.
        Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment =
            GetLazyVarCalculationEnvironment(taskGuideInstance, infoFields);
        // The SelfServiceTask type is passed to the loader. The cast below throws
        // InvalidCastException if the stored task is of another type.
        Task task = LoadTaskForExecute(taskGuideInstance, infoFields, lazyVarCalculationEnvironment, args.TaskId, typeof(SelfServiceTask));

        SelfServiceTask selfServiceTask = (SelfServiceTask)task;

        selfServiceTask.DeleteReplyProcesses(args, taskGuideInstance);

        DeleteReplyProcessResult result = new DeleteReplyProcessResult();
        result.TaskGuideInstanceId = taskGuideInstance.Id;
        result.ItemKey = task.ItemKey;

        return result;
    }


    /// <summary>
    /// Execute one script in a task guide, e.g. AddCase etc. 
    /// </summary>
    private ExecuteTaskGuideScriptResult ExecuteOneTaskGuideScript(ExecuteTaskGuideScriptArgs args)
    {
        // Runs one named script on a case. The script source is resolved in a deadlock-retried
        // transaction, an executor is built and run, and the outcome is written to the archive
        // log.
        long caseNodeId = args.CaseNodeId;

        // These locals are assigned inside getSource so that a retried attempt overwrites them.
        // They are declared outside it so the values are still available after the retry wrapper
        // returns.
        TaskGuide guide = null;
        TaskGuideInstance taskGuideInstance = null;
        string guideVersion = null;
        bool rubyScriptsExpectFieldValuesAsStrings = false;
        TaskScriptsDefinition scripts = null;
        ScriptDefinition script = null;

        // Local function passed to the retry wrapper. Each attempt re-reads the instance, the
        // guide and the scripts from scratch.
        void getSource()
        {
            // Note context TaskGuideId extractable by either TaskGuideInstance.TaskGuideId or via CaseNodeInformalCase.TaskGuide_Id
            taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, false);

            guide = TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);
            guideVersion = guide.EngineVersion;
            rubyScriptsExpectFieldValuesAsStrings = guide.RubyScriptsExpectFieldValuesAsStrings;

            // A guide without a ScriptsXml_Id yields null here, which selects the parser path
            // below.
            string xml = guide.ScriptsXml_Id.HasValue ? ScriptsXmlHandler.Get(guide.ScriptsXml_Id.Value).Content : null;
            // Scripts come either from the scripts XML stored with the guide or, when none is
            // stored, from the guide definition files.
            if (xml == null)
            {
                scripts = TaskGuideParser.GetScripts(guide.TaskGuideKey);
            }
            else
            {
                scripts = DeserializeScriptsXml(xml);
            }

            // A missing script throws. Since that is not a deadlock, the retry wrapper logs it
            // with the message below and rethrows it to the caller.
            script = scripts.FindScript(args.Name);
            if (script == null)
                throw new Exception(_("No script '{0}' found as '{1}'", args.Name, guide.TaskGuideKey).AppendTwoLines(_("Contact your system administrator.")));
        }

        // A SQL deadlock while reading the source is retried; any other exception is logged and
        // propagates out of this method.
        RetryOnSqlDeadlockWithTransaction(getSource, args.StartRebusTransaction,
            $"ExecuteTaskGuideScript initialization for script '{args.Name}' for case with nodeid '{caseNodeId}' threw an exception.");

        // Built only after getSource has succeeded, so guide and taskGuideInstance are set at this
        // point.
        GuideArgs guideArgs = new GuideArgs
        {
            RubyScriptsExpectFieldValuesAsStrings = rubyScriptsExpectFieldValuesAsStrings, 
            Version = guideVersion,
            TransactionalTaskExecution = guide.TransactionalTaskExecution,
            NgDPMainDocumentType = taskGuideInstance.DefaultNgDPMainDocument
        };

        // Create and use new contextBuilder in order to reset builder context
        var taskExecutorBuilder = ObjectContainer.PrivaViaInstance.Resolve<ITaskExecutorBuilder>();
        // The executor receives this service instance and the caller's Rebus flag along with the
        // script and guide.
        ITaskExecutor taskExecutor = taskExecutorBuilder.Build(script, caseNodeId, guide, guideArgs, args.StartRebusTransaction, this);

        // Step calculation sits outside the try below, so an exception here propagates to the
        // caller instead of becoming a failed result.
        IEnumerable<ScriptStepDefinition> steps = taskExecutor.CalculateScriptSteps();

        ExecuteTaskGuideScriptResult result = null;
        try
        {
            // An exception from Execute becomes a failed result with an empty Results list, unlike
            // the null Results used by the batch loop.
            result = taskExecutor.Execute(steps);
        }
        catch (Exception ex)
        {
            Logger.Warn($"Execution of task guide script '{args.Name}' for case with nodeid '{caseNodeId}' and task guide '{guide.Title}': " +
                $"aborted due to unexpected exception", ex);
            result = new ExecuteTaskGuideScriptResult();
            result.Results = new List<ExecuteStepResult>();
            result.Name = args.Name;
            result.Exception = ex;
        }

        // The archive entry is written for both outcomes, with IsOk choosing the completed or
        // failed type. Errors while writing are swallowed by the called method, so logging cannot
        // change the returned result.
        WriteTaskGuideScriptOperationInTransaction(CurrentUserInfo, caseNodeId, script.Name, result.IsOk ? ArchiveLogEntry.ArchiveLogOperationTypes.TaskGuideScriptCompleted : ArchiveLogEntry.ArchiveLogOperationTypes.TaskGuideScriptFailed, args.StartRebusTransaction, guide.TaskGuideKey);

        return result;
    }

    /// <summary>
    /// Returns null for null input; otherwise deserializes through the shared serializer for
    /// TaskScriptsDefinition.
    /// </summary>
    private TaskScriptsDefinition DeserializeScriptsXml(string xml)
    {
        if (xml == null)
            return null;

        using (TextReader tr = new StringReader(xml))
        {
            return XmlSerializerSingleton<TaskScriptsDefinition>.Deserialize(tr);
        }
    }

    /// <summary>
    /// Debug-runs supplied Ruby script text as one item action in a task's context. It optionally
    /// targets one list record and reports success, message and the Ruby result.
    /// </summary>
    public ExecuteRubyScriptResult ExecuteRubyScript(ExecuteRubyScriptArgs args)
    {
        long caseNodeId = args.CaseNodeId;

        CheckCaseForOperation(caseNodeId);

        CheckValidTask(caseNodeId, args.TaskId, out TaskGuideInstance taskGuideInstance, out TaskGuideItem taskGuideItem);

        TaskGuide guide = TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);

        // The debug switch is checked only after the case, the task and the guide have been
        // loaded, so problems with those surface first.
        if (!TaskManagementAppSettings.RubyDebugEnabled(null, caseNodeId))
            throw new ValidationException("Ruby script execution is not enabled for debugging.");

        var result = new ExecuteRubyScriptResult();

        ItemAction itemAction = ItemActionHandler.Get(args.ItemActionId);
        if (itemAction != null)
        {
            // These collections are filled by ExecuteItemActions and are not used further here.
            List<CreatedCaseDTO> createdCases = new List<CreatedCaseDTO>();
            List<PendingTaskGuideScript> pendingTaskGuideScripts = new List<PendingTaskGuideScript>();
            List<string> blocked = new List<string>();


            GuideArgs guideArgs = new GuideArgs
            {
                RubyScriptsExpectFieldValuesAsStrings = guide.RubyScriptsExpectFieldValuesAsStrings, 
                Version = guide.EngineVersion,
                TransactionalTaskExecution = guide.TransactionalTaskExecution,
                NgDPMainDocumentType = taskGuideInstance.DefaultNgDPMainDocument
            };

            Guid? recordId = null;
            // When a list name is given, the record is located by position. First throws
            // InvalidOperationException if no list has that name, and an unmatched position raises
            // the validation error below.
            if (args.ListName != null)
            {
                ExtensionListDTO list = ExtensionRecordService
                    .GetCaseInfo(caseNodeId, includeLists: true).Lists
                    .First(l => l.Name == args.ListName);
                ExtensionRow row = list.Rows.FirstOrDefault(r => r.Position == args.RecordCounter);
                if (row == null)
                    throw new ValidationException(
                        _("Cannot find record number {0} in the list '{1}'.", args.RecordCounter, args.ListName));

                recordId = row.Id;
            }

            // The debug args carry the script text in and the Ruby result out; Result is read back
            // after execution.
            var rubyDebugArgs = new RubyDebugArgs(
                args.Script,
                itemAction.Language,
                itemAction.ScriptIncludePartyDetails,
                itemAction.ScriptIncludeIdentityReference,
                itemAction.GenerateImportDefinitions().ToList()
            );

            AlertAndLogArgs alertAndLogArgs = new AlertAndLogArgs(taskGuideItem.ItemKey, false);

            // Runs just this one item action, with case editing allowed.
            var results = ExecuteItemActions(
                new List<ItemAction> { itemAction },
                recordId,
                taskGuideInstance,
                createdCases,
                pendingTaskGuideScripts,
                allowEditingCase: true,
                rubyArgs: rubyDebugArgs,
                guideArgs,
                alertAndLogArgs,
                blocked
            );

            // An empty results list means success. Otherwise the message is the first message
            // across all results, deserialized without localization.
            result.Success = results.Count == 0;
            result.Message = result.Success
                ? $"Ruby debug:\nScript:\n---\n'{rubyDebugArgs.Script}'\n---\nResult:\n'{rubyDebugArgs.Result}'"
                : TaskGuideUtility.TryDeserializeAndLocalize(results
                    .SelectMany(r => r.Messages)
                    .FirstOrDefault(), localize: false);
            // Set on both branches, so the Ruby result is returned even when the run reported
            // errors.
            result.RubyResult = rubyDebugArgs.Result;
            // Every message is logged, not only the first one used for the reply message.
            foreach (var itemActionError in results.SelectMany(r => r.Messages))
                Logger.Warn(TaskGuideUtility.TryDeserializeAndLocalize(itemActionError, localize: false));
        }
        else
        {
            // Without an ItemAction there is nothing to run; the call returns a failure message
            // instead of throwing.
            Logger.Warn($"Unexpected context for Ruby script: No ItemAction with id={args.ItemActionId} on task='{taskGuideItem.Title}'.");
            result.Success = false;
            result.Message = _("Unexpected context for Ruby script: No ItemAction");
        }

        // The debug run is logged even when no ItemAction was found. GetRubyDebugScriptDescription
        // then describes the context by the task only.
        LogDB.WriteExecutedRubyDebugScript(CurrentUserInfo, caseNodeId, GetRubyDebugScriptDescription(itemAction, taskGuideItem));

        return result;
    }

    /// <summary>
    /// Chooses the wording by the action's source type. The null-conditional checks send a null
    /// itemAction to the final, task-only branch.
    /// </summary>
    private string GetRubyDebugScriptDescription(ItemAction itemAction, TaskGuideItem taskGuideItem)
    {
        if (itemAction?.SourceType == ActionSourceType.TaskAction)
        {
            // For a task action, Source_Id identifies the source action, whose title is looked up
            // for the description.
            BaseAction sourceAction = new CommonBaseActionHandler().GetActionBase(itemAction.Source_Id);
            return _("Ruby context is Action '{0}' in task '{1}'", sourceAction.Title, taskGuideItem.Title);
        }
        else if (itemAction?.SourceType == ActionSourceType.TaskGuideItem)
        {
            return _("Ruby context is RelatedItemAction, ExecuteOn='{0}' in task '{1}'", itemAction.ExecutedOn.ToString(), taskGuideItem.Title);
        }
        else
        {
            return _("Ruby context is task '{0}'", taskGuideItem.Title);
        }
    }

    /// <summary>
    /// Rebuilds the header, body and sidebar layout XML references of an old guide from its
    /// definition files and saves the guide. As the log text states, the current load is expected
    /// to fail and a manual reload should then succeed.
    /// </summary>
    private void BackwardsCompatibleLayoutXmlGeneration(string taskGuideKey, TaskGuide guide)
    {
        Logger.Warn("During xaml loading for old guide (taskGuideKey=" + taskGuideKey + ") without saved xaml layouts: " +
                     "Trying to create original layout xml from guide definition files...");

        TaskGuideDefinition definitionFromFiles = TaskGuideParser.GetElement(taskGuideKey, true);

        // FindOrCreateXml is called for each of the three layouts, so matching stored XML is
        // reused instead of being duplicated.
        guide.SetLayoutXmlIds(LayoutXmlHandler.FindOrCreateXml(definitionFromFiles.HeaderLayoutXml),
            LayoutXmlHandler.FindOrCreateXml(definitionFromFiles.BodyLayoutXml),
            LayoutXmlHandler.FindOrCreateXml(definitionFromFiles.SideBarXml));

        guide.EngineVersion = "0LayoutXml";
        // The layout ids and the changed engine version are persisted together in this single
        // update.
        TaskGuideHandler.Update(guide);

        Logger.Debug("Recreated layout xml has been saved on old guide (taskGuideKey=" + taskGuideKey + "): " + "Xaml loading will deliberately fail. Manual reload should then succeed!");
    }

    /// <summary>
    /// Returns a new, empty Hashtable on every call.
    /// </summary>
    private Hashtable GetExternalMessageMergeData()
    {
        Hashtable result = new Hashtable();
        return result;
    }

    /// <summary>
    /// Populates a task the caller already has, without a variable environment, mail receivers or
    /// approval process, but with documents and self-service properties.
    /// </summary>
    public Task LoadTaskPlain(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Task task)
    {
        PopulateTask(task, taskGuideInstance, infoFields, null, false, false, true, true);
        return task;
    }

    /// <summary>
    /// An unrecognised task type name passes a null type to the loader. None of the optional data
    /// sets are attached.
    /// </summary>
    public Task LoadTaskForClientGetTasks(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, long taskId, string taskTypeName)
    {
        Task task = TaskHandler.GetTask(taskId, TaskTypeMetaManager.IsKnownName(taskTypeName) ? TaskTypeMetaManager.GetTypeByName(taskTypeName).EntityType : null);
        PopulateTask(task, taskGuideInstance, infoFields, lazyVarCalculationEnvironment, false, false, false, false);
        return task;
    }

    /// <summary>
    /// Loads the task with every optional data set, as needed before executing on it.
    /// </summary>
    public Task LoadTaskForExecute(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, long taskId, Type type = null)
    {
        Task task = TaskHandler.GetTask(taskId, type);
        PopulateTask(task, taskGuideInstance, infoFields, lazyVarCalculationEnvironment, true, true, true, true);
        return task;
    }

    /// <summary>
    /// Shared loader behind the three Load methods. A null task is left untouched. Each flag adds
    /// one related data set to the load arguments before Task.Load runs.
    /// </summary>
    private void PopulateTask(Task task, TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, bool withMailReceivers, bool withApprovalProcess, bool withDocuments, bool withSelfServiceProperties)
    {
        if (task != null)
        {
            // Actions are fetched with an empty state-validation list.
            List<BaseAction> actions = new TaskBaseActionHandler().GetActionsForTask(task.Id, new List<StateValidation>());

            Dictionary<Guid, TaskDynamicListData> dynamicListData =
                TaskDynamicListDataHandler.LoadDynamicListData(taskGuideInstance.Id, task.ItemKey);

            // Starts empty and is handed to the load arguments.
            Dictionary<string, EnumTypeItem> enumTypes = new Dictionary<string, EnumTypeItem>();
            TaskLoadArgs args = TaskLoadArgs.Default(taskGuideInstance, infoFields, actions, enumTypes, lazyVarCalculationEnvironment);
            args.WithDynamicListData(dynamicListData);

            if (withMailReceivers)
            {
                args.WithMailReceivers(new MailReceiverHandler().GetMailReceiversForTask(task.Id).ToList());
            }
            
            if (withApprovalProcess)
            {
                args.WithApprovalProcess(new TaskGuideApprovalProcessService().GetByTaskId(task.Id));
            }

            if (withDocuments)
            {
                List<TaskDocument> taskDocuments = new TaskDocumentHandler().GetDocumentsForTask(task.Id);
                args.WithDocuments(taskDocuments);
            }

            if (withSelfServiceProperties)
            {
                List<SelfServiceTaskProperty> properties = new SelfServiceTaskPropertyHandler().GetPropertiesForTask(task.Id);
                args.WithSelfServiceProperties(properties);
            }

            // Called last, so every optional data set selected above is attached before the task
            // loads.
            task.Load(args);
        }
    }

    public void VerifyLicense()
    {
        // Throws AccessDeniedException when the license lacks Task Management; otherwise it
        // returns silently.
        if (!new LicenseService().LicenseInformation.TaskManagementLicensed)
            throw new AccessDeniedException(_("No license to Task Management."), false, true);
    }


    /// <summary>
    /// Writes an entry to the ArchiveLog table. 
    /// Returns null in case of exception under invokation.
    /// </summary>
    public long? WriteTaskGuideScriptOperationInTransaction(UserInfo userInfo, long caseNodeId, string scriptName, ArchiveLogEntry.ArchiveLogOperationTypes operationType, bool startRebusTransaction, string guideKey)
    {
        // Stays null if every attempt fails, because the handler below resets it.
        long? logDbResult = null;
        RetryOnSqlDeadlockAndCatchExceptionsWithTransaction(() =>
        {
            // The logged script name is suffixed with the guide key's localization context.
            logDbResult = LogDB.WriteTaskGuideScriptOperation(userInfo, caseNodeId, scriptName + TaskGuideUtility.LocalizationContext(guideKey), operationType);
        }, startRebusTransaction, ex =>
        {
            // Runs for any exception, whether deadlock retries were exhausted or it was another
            // exception type. The exception is logged and not rethrown.
            Logger.Warn($"The 'ArchiveLog' operation 'WriteTaskGuideScriptOperation' failed. The parameters where: caseNodeId={caseNodeId}, scriptName={scriptName}, operationType={operationType}", ex);
            logDbResult = null;
        }
        );

        return logDbResult;
    }

    public void RetryOnSqlDeadlockWithTransaction(Action action, bool startRebusTransaction, string logMessageOnException)
    {
        // Used both when deadlock retries run out and for any other exception: it logs with the
        // caller's message and rethrows.
        Action<Exception> logAndThrow = ex =>
        {
            Logger.Error(logMessageOnException, ex);
            throw ex;
        };
        // Only SqlDeadlockException is retried; the cancel predicate accepts every exception, so
        // all others go straight to logAndThrow.
        RetryWithTransaction(action,
            ExceptionRetryManager.ExceptionHasType<SqlDeadlockException>,
            logAndThrow,
            ex => true,
            logAndThrow, startRebusTransaction
        );
    }

    public void RetryOnSqlDeadlockAndCatchExceptionsWithTransaction(Action action, bool startRebusTransaction, Action<Exception> exceptionHandler)
    {
        // Same retry policy as above, but the caller's handler decides what happens to both
        // exhausted and non-deadlock exceptions.
        RetryWithTransaction(action,
            ExceptionRetryManager.ExceptionHasType<SqlDeadlockException>,
            exceptionHandler,
            ex => true,
            exceptionHandler, startRebusTransaction
        );
    }

    /// <summary>
    /// General retry mechanism that wraps the code to be retried within a Rebus sync transaction and an IDbTransaction.
    /// Together with the retryable code some custom error handling may also be stated.
    /// </summary>
    /// <param name="action">The to be retried code.</param>
    /// <param name="retryPredicate">Function to state exceptions to retry within. Evaluated first.</param>
    /// <param name="retryExceededHandler">Called if the predicate above is true but the retry count has been exceeded.</param>
    /// <param name="cancelPredicate">Function to state exceptions to cancel operation within. Evaluated second.</param>
    /// <param name="cancelHandler">Called if the predicate above is true.</param>
    /// <param name="startRebusTransaction">If set to true the action will be wrapped within a Rebus transactionscope.
    /// If set as true and no Rebus transaction is open, this will start a new.
    /// If set as false nothing will occur. In this case an InvalidOperationException will be thrown if nothing else is stated within retryPredicate.</param>
    public void RetryWithTransaction(Action action, Func<Exception, bool> retryPredicate, Action<Exception> retryExceededHandler, Func<Exception, bool> cancelPredicate, Action<Exception> cancelHandler, bool startRebusTransaction)
    {
        // Adapts the synchronous action: it runs to completion inside the lambda, which then
        // returns an already completed task.
        Func<System.Threading.Tasks.Task> asyncAction = () =>
        {
            action();
            return System.Threading.Tasks.Task.CompletedTask;
        };
        // Blocks until the retry loop finishes; GetAwaiter().GetResult() rethrows the original
        // exception rather than an AggregateException.
        RetryAsyncWithTransaction(asyncAction, retryPredicate, retryExceededHandler, cancelPredicate, cancelHandler, startRebusTransaction)
            .GetAwaiter().GetResult();
    }

    public async System.Threading.Tasks.Task RetryAsyncOnSqlDeadlockWithTransaction(Func<System.Threading.Tasks.Task> asyncAction, bool startRebusTransaction, string logMessageOnException)
    {
        Action<Exception> logAndThrow = ex =>
        {
            Logger.Error(logMessageOnException, ex);
            throw ex;
        };
        // Async counterpart of RetryOnSqlDeadlockWithTransaction, with the same deadlock-only
        // retry and the same log-and-rethrow handling.
        await RetryAsyncWithTransaction(asyncAction,
            ExceptionRetryManager.ExceptionHasType<SqlDeadlockException>,
            logAndThrow,
            ex => true,
            logAndThrow, startRebusTransaction
        );
    }

    /// <summary>
    /// General retry mechanism that wraps the code to be retried within a Rebus sync transaction and an IDbTransaction.
    /// Together with the retryable code some custom error handling may also be stated.
    /// </summary>
    /// <param name="asyncAction">The to be retried code.</param>
    /// <param name="retryPredicate">Function to state exceptions to retry within. Evaluated first.</param>
    /// <param name="retryExceededHandler">Called if the predicate above is true but the retry count has been exceeded.</param>
    /// <param name="cancelPredicate">Function to state exceptions to cancel operation within. Evaluated second.</param>
    /// <param name="cancelHandler">Called if the predicate above is true.</param>
    /// <param name="startRebusTransaction">If set to true the action will be wrapped within a Rebus transactionscope.
    /// If set as true and no Rebus transaction is open, this will start a new.
    /// If set as false nothing will occur. In this case an InvalidOperationException will be thrown if nothing else is stated within retryPredicate.</param>
    public async System.Threading.Tasks.Task RetryAsyncWithTransaction(Func<System.Threading.Tasks.Task> asyncAction, Func<Exception, bool> retryPredicate, Action<Exception> retryExceededHandler, Func<Exception, bool> cancelPredicate, Action<Exception> cancelHandler, bool startRebusTransaction)
    {
        // One DBHandler serves every attempt. Each attempt opens its own transaction at the
        // handler's current isolation level.
        DBHandler db = new DBHandler();
        // The retry count is passed to RetryAsync together with the two numeric arguments that
        // follow it.
        var retryCountOnDeadlock = 5;
        await ExceptionRetryManager.RetryAsync(async () =>
        {
            if (startRebusTransaction)
            {
                // Complete is reached only when the database call returns normally, so a thrown
                // exception disposes the Rebus scope without completing it.
                using (var context = RebusTransactionManager.StartSync())
                {
                    await db.ExecuteAsyncInTransaction(asyncAction, false, true, db.GetCurrentIsolationLevel());
                    context.Complete();
                }
            }
            else
            {
                // Without the Rebus flag, only the database transaction wraps the action.
                await db.ExecuteAsyncInTransaction(asyncAction, false, true, db.GetCurrentIsolationLevel());
            }
        },
        retryPredicate,
        retryExceededHandler,
        cancelPredicate,
        cancelHandler, retryCountOnDeadlock, 100, 400);

    }

    /// <summary>
    /// Composite ID for uniquely identifying an invoked InnerActions within an ItemAction for logging
    /// </summary>
    private string GetQualifiedInfoStringIdentifier(BaseAction innerAction)
    {
        // Builds a log identifier for an inner action. A WebPushAction with key K gives "Type:
        // WebPush, Key: K". Any other action with a null Name and Title T gives "Type: Action,
        // Name: 'T'".
        string identifier, scriptType;
        if (innerAction is WebPushAction webPushAction)
        {
            identifier = "Key: " + webPushAction.Key;
            scriptType = "WebPush";
        }
        else // PrivaVia Action
        {
            identifier = "Name: " + (innerAction.Name ?? $"'{innerAction.Title}'");
            scriptType = "Action";
        }
        return $"Type: {scriptType}, {identifier}";
    }

    /// <summary>
    /// Caches the reversed party tree path of the current user in _currentUserPartyTreePath on
    /// first read. A null result would be recomputed on every read.
    /// </summary>
    private List<EsdhParty> CurrentUserPartyTreePath
    {
        get
        {
            if (_currentUserPartyTreePath == null)
            {
                EsdhParty userAsEsdhParty = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId, UserHandler.GetUserId(CurrentUserInfo), CurrentUserInfo, false, false);
                _currentUserPartyTreePath = EsdhPartyHandler.GetPartyTreePathReversed(userAsEsdhParty, CurrentUserInfo);
            }

            return _currentUserPartyTreePath;
        }
    }

    /// <summary>
    /// A guide without creator specifications is visible to everyone. Otherwise the first matching
    /// specification makes it visible, and no match, including an empty list, hides it.
    /// </summary>
    private bool IsVisibleForUser(TaskGuideDefinition guide)
    {
        List<CreatorSpecificationType> creatorSpecifications = GetCreatorSpecifications(guide);
        if (creatorSpecifications == null)
            return true;

        foreach (CreatorSpecificationType creatorSpecification in creatorSpecifications)
        {
            // A recursive specification matches any party anywhere on the user's path.
            if (creatorSpecification.IsRecursive) // Go through user party tree
            {
                if (CurrentUserPartyTreePath.Any(p => creatorSpecification.IsSameParty(p)))
                {
                    return true;
                }
            }
            else
            {
                // Non-recursive external parties are skipped and never grant visibility.
                if (creatorSpecification.Party.IsExternal) // External guide for other systems only
                    continue;

                // An organization is compared only with the path's second element;
                // ElementAtOrDefault yields null when the path has fewer than two entries.
                if (creatorSpecification.Party.IsOrganization) // Check "Person"-level only
                {
                    if (creatorSpecification.IsSameParty(CurrentUserPartyTreePath.ElementAtOrDefault(1)))
                    {
                        return true;
                    }
                }
                else // Check direct match, no matter what level
                {
                    // Other parties are compared with the first element of the path; First throws
                    // InvalidOperationException if the path is empty.
                    if (creatorSpecification.IsSameParty(CurrentUserPartyTreePath.First()))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
