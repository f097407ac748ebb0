/*
 * Handles the task-guide operations for a case: running and finalizing task actions, turning
 * script errors into alert logs, querying external autocomplete services, removing or detaching
 * task guides, toggling item visibility, registering task notes and starting task guide scripts.
 * Running an action is a two-step flow: TaskAction validates the task and action and runs it, then
 * FinalizeTaskAction receives that result, completes it and writes an audit record.
 * AutoCompleteQuery looks up the autocomplete configuration by key, builds a POST object or a flat
 * string body, sends the request and converts the returned items, by default or through a
 * converter such as AutocompleteResultToCaseConverter. All operations share the service's handlers
 * and CurrentUserInfo, which supplies the acting user for logs, audit records and request bodies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using PrivaVia.Base;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using log4net;
using Ramone;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.Case;
using static PrivaVia.Product.F2.Common.Document;
using CuttingEdge.Conditions;
using System.Runtime.CompilerServices;
using PrivaVia.F2.ExternalAutoCompleter;
using PrivaVia.Cabinet.Server.Log;
using Newtonsoft.Json.Linq;
using PrivaVia.Database;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public partial class TaskManagementService
    {
        /// <summary>
        /// Runs one action of an action task or web push task on a case and hands off to the task's
        /// DoAction, passing the log-entry handler and this service. The result is tagged with the
        /// guide key, the task's item key and an identifier for the action, so the caller can pass
        /// it to FinalizeTaskAction.
        /// </summary>
        public TaskActionResult TaskAction(TaskActionArgs args)
        {
            Condition.Requires(args).IsNotNull();

            var caseNodeId = args.CaseNodeId;
            CheckCaseForOperation(caseNodeId);

            TaskGuideInstance taskGuideInstance;
            Task task;
            // The expected task type follows IsWebPushTask: a web push ID is looked up as
            // WebPushTask, any other as ActionTask.
            CheckValidTask(caseNodeId, args.TaskId, out taskGuideInstance, out task, args.IsWebPushTask ? typeof(WebPushTask) : typeof(ActionTask));

            var actionTask = task as ActionTaskBase;
            if (task == null)
                throw new ValidationException(_("Unknown task with ID '{0}'.", args.TaskId));

            var taskGuide = TaskGuideHandler.Get(task.TaskGuide_Id, false);
            // The action type follows IsWebPushAction, which is checked separately from the task
            // flag.
            BaseAction action = CommonBaseActionHandler.GetAction(args.Id, args.IsWebPushAction ? typeof(WebPushAction) : typeof(ActionTaskAction));
            if (action == null)
                throw new ValidationException(_("Unknown action with ID '{0}'.", args.Id));

            // The task's Url, Secret and Receiver are copied onto the action before it runs, so it
            // targets the task's endpoint; this happens only when both the task and the action are
            // web push types.
            if (task is WebPushTask webPush)
            {
                var url = webPush.Url;
                var secret = webPush.Secret;
                var receiver = webPush.Receiver;
                if (action is WebPushAction webPushAction)
                {
                    webPushAction.Url = url;
                    webPushAction.Secret = secret;
                    webPushAction.Receiver = receiver;
                }
            }

            // Alerts for this run are keyed by the task's item key, and the caller's
            // SuppressAlerts choice is carried into the action.
            var alertAndLogArgs = new AlertAndLogArgs(task.ItemKey, args.SuppressAlerts);

            TaskActionResult taskActionResult = actionTask.DoAction(taskGuideInstance, taskGuide, action, alertAndLogArgs, TaskActionLogEntryHandler, this);

            taskActionResult.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, actionTask.ItemKey, GetQualifiedInfoStringIdentifier(action));

            return taskActionResult;
        }

        /// <summary>
        /// Turns the errors from a batch of recursive script runs into alert log entries for the
        /// case's task guide instance and saves them. It then replaces the result's AlertLogs with
        /// every alert log stored for that instance, older ones included, not just the new ones.
        /// </summary>
        public T FinalizeTaskLogging<T>(T taskGuideScriptResult, long caseNodeId, long taskId, TaskGuideLogType logType) where T : TaskResultBase
        {
            TaskGuideInstance taskGuideInstance;
            Task task;
            CheckValidTask(caseNodeId, taskId, out taskGuideInstance, out task, typeof(Task));

            var alertLogEntries = new List<TaskActionLogEntry>();
            // A null list counts as zero, so no entries are built and only the stored alert logs
            // are reloaded.
            var retriedTaskGuideScripts = taskGuideScriptResult.TaskGuideScriptRecursiveResults?.Count ?? 0;
            if (retriedTaskGuideScripts > 0)
            {
                // Taken once, so all entries written by this call share one timestamp.
                var timeOfExecution = DateTime.Now;
                foreach (var taskGuideScriptResultDTO in taskGuideScriptResult.TaskGuideScriptRecursiveResults)
                {
                    if (!taskGuideScriptResultDTO.Errors.IsNullOrEmpty())
                    {
                        var itemKey = taskGuideScriptResultDTO.IssuingTaskItemKey;
                        // An alert is shown only when the issuing context does not suppress alerts
                        // and the error came from another case or the script was aborted. For
                        // example, an error on this same case from a script that was not aborted
                        // is logged without an alert, while one from a different case node ID
                        // raises an alert.
                        var showAlert = !taskGuideScriptResultDTO.IssuingContextSuppressesAlerts && (taskGuideScriptResultDTO.CaseNodeId != caseNodeId || taskGuideScriptResultDTO.TaskGuideScriptAborted);
                        // ErrorMessage is passed true when the error came from a different case
                        // than the one being finalized.
                        alertLogEntries.Add(new TaskActionLogEntry(taskGuideInstance.Id, itemKey, timeOfExecution, false, taskGuideScriptResultDTO.ErrorMessage(!(taskGuideScriptResultDTO.CaseNodeId == caseNodeId)), CurrentUserInfo, null, null, false, logType, showAlert));
                    }
                }
            }
            // Save is called with the list even when no entries were gathered.
            TaskActionLogEntryHandler.Save(alertLogEntries);

            // Uses the localization flag of the case's task guide; it falls back to false when no
            // guide is returned.
            var toLocalize = GetTaskGuideFromCaseNodeId(caseNodeId, false)?.Localize ?? false;

            taskGuideScriptResult.AlertLogs = TaskActionLogEntryHandler.GetAllAlertLogsForTaskGuide(taskGuideInstance.Id)
                .Select(log => 
                {
                    return log.PopulateDTO(taskGuideInstance.TaskGuideKey, toLocalize);
                })
                .ToList();

            return taskGuideScriptResult;
        }

        /// <summary>
        /// Second step after TaskAction. It validates the task and action the same way, but without
        /// CheckCaseForOperation, then lets the task finalize the action with the earlier result.
        /// Finally it writes an executed-action record built by TaskGuideUtility.Serialize from the
        /// guide key and the action and task titles.
        /// </summary>
        public TaskActionResult FinalizeTaskAction(TaskActionArgs args, TaskActionResult preResult)
        {
            Condition.Requires(args).IsNotNull();

            var caseNodeId = args.CaseNodeId;

            TaskGuideInstance taskGuideInstance;
            Task task;
            CheckValidTask(caseNodeId, args.TaskId, out taskGuideInstance, out task, args.IsWebPushTask ? typeof(WebPushTask) : typeof(ActionTask));

            var actionTask = task as ActionTaskBase;
            if (task == null)
                throw new ValidationException(_("Unknown task with ID '{0}'.", args.TaskId));

            BaseAction action = CommonBaseActionHandler.GetAction(args.Id, args.IsWebPushAction ? typeof(WebPushAction) : typeof(ActionTaskAction));
            if (action == null)
                throw new ValidationException(_("Unknown action with ID '{0}'.", args.Id));

            // Finalization runs before the record is written, so if FinalizeAction throws, no
            // executed-action record is written.
            var result = actionTask.FinalizeAction(caseNodeId, taskGuideInstance.Id, action, preResult, CurrentUserInfo, TaskActionLogEntryHandler);

            var taskGuide = TaskGuideHandler.Get(task.TaskGuide_Id, false);

            LogDB.WriteExecutedTaskAction(CurrentUserInfo, args.CaseNodeId, TaskGuideUtility.Serialize("'{0}' (in task '{1}')", taskGuide.TaskGuideKey, action.Title, task.Title));

            return result;
        }

        /// <summary>
        /// Converter for AutoCompleteQuery's resultValueConverter. It treats each item's Value as a
        /// case ID, loads that case and yields an item whose value is the case object. It is a lazy
        /// iterator, so nothing is loaded until the caller enumerates it; AutoCompleteQuery does
        /// this with ToList.
        /// </summary>
        public IEnumerable<AutoCompleteQueryResultItem> AutocompleteResultToCaseConverter(AutoCompleteItem autocomplete, IEnumerable<AutoCompleteResponseData.ItemData> resultItems)
        {
            // The cache lives for one call only, so a case ID repeated in a response is read once.
            // Failed reads are not cached, so a repeated failing ID is tried again.
            var cachedValues = new Dictionary<long, NavigationSimpleCase>();
            // A null Value fails the whole response, while an empty or non-numeric Value is only
            // logged and skipped. For example, "42" loads case 42, "" or "abc" logs a warning, and
            // null throws.
            foreach (var item in resultItems)
                if (item.Value == null)
                    throw new InvalidOperationException("Error in AutoComplete response with Key '" + autocomplete.Key + "': An item contains no Value.");
                else if (!item.Value.IsNullOrEmpty() && long.TryParse(item.Value, out var caseId))
                {
                    NavigationSimpleCase foundCase;
                    if (!cachedValues.ContainsKey(caseId))
                    {
                        try
                        {
                            foundCase = new CaseService().ReadNavigationSimpleCase(caseId);
                        }
                        catch
                        {
                            // Any exception while reading the case drops that item without
                            // logging, and the next item is processed.
                            continue;
                        }
                        cachedValues[caseId] = foundCase;
                    }
                    else
                        foundCase = cachedValues[caseId];
                    // When the service sends no Display text, the case's ToString text is shown.
                    yield return ResultFromResponse(autocomplete, item.Outputs, foundCase, item.Display ?? foundCase.ToString());
                }
                else
                {
                    // Also reached for empty strings, so the warning then shows an empty value.
                    Logger.Warn($"Case-AutoComplete response with Key '{autocomplete.Key}': Unable to convert {item.Value} into a number in autocomplete query.");
                }
            yield break;
        }

        /// <summary>
        /// Builds one result item and maps each output's service parameter name back to the form
        /// field configured for it; unmatched names are kept. For example, if the service returns
        /// output "zip" and the configuration maps ServiceParameter "zip" to FieldName
        /// "PostalCode", the output is named "PostalCode". Null outputs give null Outputs.
        /// </summary>
        private AutoCompleteQueryResultItem ResultFromResponse(AutoCompleteItem autocomplete, AutoCompleteResponseData.FieldData[] outputs, object value, string display)
        {
            return new AutoCompleteQueryResultItem
            {
                Value = value,
                Display = display,
                Outputs = outputs?.Select(o => new AutoCompleteQueryResultItemOutput
                {
                    Name = autocomplete.Outputs?.FirstOrDefault(od => od.ServiceParameter == o.Name)?.FieldName ?? o.Name,
                    Value = o.Value
                }).ToArray()
            };
        }

        /// <summary>
        /// Sends an external autocomplete request for the configured key and returns the converted
        /// items. Exceptions raised inside the request block are logged, not thrown. The returned
        /// Success and Message are whatever was read before the failure, or false and null if
        /// nothing was read.
        /// </summary>
        public AutoCompleteQueryResult AutoCompleteQuery(AutoCompleteQueryArgs arg, Func<AutoCompleteItem, IEnumerable<AutoCompleteResponseData.ItemData>, IEnumerable<AutoCompleteQueryResultItem>> resultValueConverter = null)
        {
            // An unknown key returns Success false with a fixed message, and no request is sent.
            AutoCompleteItem ac = AutoCompleteDataHandler.GetAutoComplete(arg.Key);
            if (ac == null)
            {
                Logger.Error("External AutoComplete request could not execute: No AutoCompleteItem could be found with key '" + arg.Key + "'");
                return new AutoCompleteQueryResult { Success = false, Message = "AutoComplete information not found." };
            }

            var outSuccess = false;
            string outMessage = null;
            var items = new List<AutoCompleteQueryResultItem>();
            // Inputs with a null Value are dropped, and each remaining one is renamed from its
            // form field to its configured ServiceParameter. Configured inputs with no FieldName
            // are appended with a null value. First throws if an input names a field that is not
            // configured. When arg.Inputs is null, no inputs are sent at all, not even the
            // configured parameters.
            var inputs = arg.Inputs == null ? null :
                arg.Inputs.Where(i => i.Value != null)
                .Select(i => new ExternalRequestInput
                {
                    Name = ac.Inputs.First(i2 => i2.FieldName == i.Name).ServiceParameter,
                    Value = i.Value
                })
                .Concat(ac.Inputs.Where(i2 => i2.FieldName == null)
                .Select(i2 => new ExternalRequestInput
                {
                    Name = i2.ServiceParameter,
                    Value = null
                }))
                .ToArray();

            object body;
            // POST gets a typed body object; every other method, including an empty or null one,
            // gets a flat dictionary of strings.
            if (ac.Method == "POST")
            {
                body = new AutoCompleteRequest
                {
                    F2SessionId = CurrentUserInfo.SessionGuid?.ToString(),
                    F2Username = CurrentUserInfo.Username,
                    F2PartyNo = UserHandler.GetDocSearchIdFromStaffId(CurrentUserInfo.StaffId),
                    CaseId = arg.CaseNodeId,
                    Query = arg.Query,
                    Inputs = inputs,
                };
            }
            else
            {
                // A missing session GUID gives a null F2SessionId value.
                var flatBody = new Dictionary<string, string>() {
                    { "F2SessionId", CurrentUserInfo.SessionGuid?.ToString() },
                    { "F2Username", CurrentUserInfo.Username },
                    { "F2PartyNo", UserHandler.GetDocSearchIdFromStaffId(CurrentUserInfo.StaffId).ToString() },
                    { "CaseId", arg.CaseNodeId.ToString() },
                    { "Query", arg.Query },
                };
                body = flatBody;
                foreach (var input in inputs ?? Enumerable.Empty<ExternalRequestInput>())
                {
                    // Add throws ArgumentException when a service parameter repeats a key that is
                    // already present, such as "Query", or when two inputs map to the same
                    // parameter. This happens before the try block, so the exception reaches the
                    // caller.
                    flatBody.Add(input.Name, ExternalRequestHelper.ParameterValueToString(input.Value));
                }
            }

            Request request = null;
            try
            {
                // An empty or null method is sent as GET, which matches the flat body built above.
                var method = !string.IsNullOrEmpty(ac.Method) ? ac.Method : "GET";
                request = ExternalRequestHelper.CreateRequest(ac.Url, ac.Secret, method, body, ac.Receiver, CurrentUserInfo.Language);
                Logger.Debug($"Sending AutoComplete query request to {request.Url.AbsoluteUri} ({method})");
                // The response is disposed when the try block ends.
                using var response = request.Submit<AutoCompleteResponseData>();
                outSuccess = response.Body.Success;
                outMessage = response.Body.Message;
                if (response.Body.Items != null)
                {
                    if (resultValueConverter != null)
                    {
                        items = resultValueConverter(ac, response.Body.Items).ToList();
                    }
                    else
                    {
                        foreach (AutoCompleteResponseData.ItemData item in response.Body.Items)
                        {
                            // The default path rejects empty values as well as null ones, unlike
                            // the case converter, which rejects only null. The exception is caught
                            // below and logged.
                            if (string.IsNullOrEmpty(item.Value))
                                throw new InvalidOperationException("Error in AutoComplete response with Key '" + ac.Key + "': An item contains no Value.");
                            items.Add(ResultFromResponse(ac, item.Outputs, item.Value, item.Display ?? item.Value));
                        }
                    }
                }
            }
            catch (WebException exp)
            {
                // For HTTP error responses, the response URL, content type and method are logged.
                // Other web failures log the request URL, or the configured URL if the request was
                // never created.
                if (exp.Response is HttpWebResponse webResponse)
                {
                    var contentType = webResponse.ContentType;
                    var url = webResponse.ResponseUri.ToString();
                    var method = webResponse.Method;
                    Logger.Error($"External AutoComplete request to '{url}' failed. ContentType: {contentType}, Method: {method}", exp);
                }
                else
                {
                    Logger.Error($"External AutoComplete request to '{(request == null ? ac.Url : request.Url.OriginalString)}' failed.", exp);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"External AutoComplete request to '{(request == null ? ac.Url : request.Url.OriginalString)}' failed.", e);
            }
            // Items is empty when the response carried none or the conversion failed before
            // filling it.
            return new AutoCompleteQueryResult { Success = outSuccess, Message = outMessage, Items = items.ToArray() };
        }

        /// <summary>
        /// Only returns the name of the script configured to run when the guide is opened; it does
        /// not run the script.
        /// </summary>
        public ExecuteOnTaskGuideLoadedResult ExecuteOnTaskGuideLoaded(ExecuteOnTaskGuideLoadedArgs args)
        {
            Condition.Requires(args).IsNotNull();

            var caseNodeId = args.CaseNodeId;
            CheckCaseForOperation(caseNodeId);

            TaskGuide taskGuide = GetTaskGuideFromCaseNodeId(caseNodeId, true);
            var onTaskGuideOpenedTaskGuideScriptName = taskGuide.OnTaskGuideOpenedTaskGuideScriptName;

            return new ExecuteOnTaskGuideLoadedResult { CaseNodeId = caseNodeId, ScriptName = onTaskGuideOpenedTaskGuideScriptName };

        }

        /// <summary>
        /// Deletes the case's task guide instance and then, if no other instance uses its guide,
        /// the guide as well. It finishes by writing a removal audit record.
        /// </summary>
        public void RemoveTaskGuide(long caseNodeId)
        {
            AssertCaseNotLocked(caseNodeId);

            TaskGuideInstance taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);

            TaskGuideInstanceHandler.Remove(taskGuideInstance.Id);
            Logger.Debug($"Dynamic TaskGuideInstance with id={taskGuideInstance.Id} on case with nodeid={caseNodeId} is deleted.");

            // The title is read before the guide may be deleted below; an instance without a guide
            // is logged with a placeholder name.
            string taskGuideName = taskGuideInstance.HasTaskGuide ? TaskGuideHandler.Get(taskGuideInstance.TaskGuideId, true).Title : "<unknown task guide>";
            if (taskGuideInstance.HasTaskGuide)
            {
                // Checked after this instance is removed, so only other instances can keep the
                // guide in use.
                if (!TaskGuideInstanceHandler.IsTaskGuideInUse(taskGuideInstance.TaskGuideId))
                {
                    Logger.Debug($"Static TaskGuide with id={taskGuideInstance.TaskGuideId} is nolonger in use. It is deleted.");
                    TaskGuideHandler.Remove(taskGuideInstance.TaskGuideId);
                }
            }
            
            LogDB.WriteTaskGuideRemoved(CurrentUserInfo, caseNodeId, taskGuideName + TaskGuideUtility.LocalizationContext(taskGuideInstance.TaskGuideKey));
        }

        /// <summary>
        /// Unlike RemoveTaskGuide, keeps the instance, detaches its guide and saves it. The guide
        /// is deleted only if it is no longer used, and the audit record is written the same way.
        /// </summary>
        public void DetachTaskGuide(long caseNodeId)
        {
            AssertCaseNotLocked(caseNodeId);

            TaskGuideInstance taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
            // The guide ID and title are captured before DetachGuide changes the instance and
            // before the guide may be deleted; a null title gives an empty name in the record.
            long taskGuideId = taskGuideInstance.TaskGuideId;
            string taskGuideName = TaskGuideHandler.Get(taskGuideId, true)?.Title;
            taskGuideInstance.DetachGuide();
            TaskGuideInstanceHandler.Update(taskGuideInstance);
            Logger.Debug($"Task guide detached from case with nodeid={caseNodeId}.");

            // Runs after Update has saved the detached instance.
            if (!TaskGuideInstanceHandler.IsTaskGuideInUse(taskGuideId))
            {
                Logger.Debug($"Static TaskGuide with id={taskGuideId} is nolonger in use. It is deleted.");
                new TaskGuideHandler().Remove(taskGuideId);
            }
            

            LogDB.WriteTaskGuideRemoved(CurrentUserInfo, caseNodeId, taskGuideName + TaskGuideUtility.LocalizationContext(taskGuideInstance.TaskGuideKey));
        }

        public ForceVisibilityResult ToggleForceVisibilityHide(ToggleForceVisibilityArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            return ToggleForceVisibilityHelper(args.ItemId, args.CaseNodeId, true);
        }

        public ForceVisibilityResult ToggleForceVisibilityShow(ToggleForceVisibilityArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            return ToggleForceVisibilityHelper(args.ItemId, args.CaseNodeId, false);
        }

        /// <summary>
        /// Shared by both visibility toggles. It validates the case and the item, loads the item
        /// instance by guide instance and item key, and flips the hide or show state.
        /// CreateOrUpdate then saves the item instance whether or not it was stored before, and the
        /// result reports the new ForceVisibility.
        /// </summary>
        public ForceVisibilityResult ToggleForceVisibilityHelper(long itemId, long caseNodeId, bool toggleHide)
        {
            CheckCaseForOperation(caseNodeId);

            TaskGuideInstance taskGuideInstance;
            TaskGuideItem taskGuideItem;
            CheckValidTaskGuideItem(caseNodeId, itemId, out taskGuideInstance, out taskGuideItem);

            TaskGuideItemInstance taskGuideItemInstance = GetItemInstance(taskGuideInstance.Id, taskGuideItem.ItemKey);
            if (toggleHide)
                taskGuideItemInstance.ToggleForceVisibilityHide();
            else
                taskGuideItemInstance.ToggleForceVisibilityShow();

            TaskGuideItemInstanceHandler.CreateOrUpdate(taskGuideItemInstance);

            return new ForceVisibilityResult { ForceVisibility = taskGuideItemInstance.ForceVisibility };
        }

        /// <summary>
        /// Stores a note reference on a task's item instance. Nothing is saved when the note ID is
        /// unchanged, so a new pass key sent with the same ID is not stored.
        /// </summary>
        public void RegisterTaskNote(long taskId, long caseNodeId, string noteId, string notePassKey)
        {
            CheckCaseForOperation(caseNodeId);

            TaskGuideInstance taskGuideInstance;
            TaskGuideItem taskGuideItem;
            CheckValidTask(caseNodeId, taskId, out taskGuideInstance, out taskGuideItem);

            TaskGuideItemInstance taskGuideItemInstance = GetItemInstance(taskGuideInstance.Id, taskGuideItem.ItemKey);
            if (noteId != taskGuideItemInstance.NoteId)
            {
                taskGuideItemInstance.RegisterNoteReference(noteId, notePassKey);
                TaskGuideItemInstanceHandler.CreateOrUpdate(taskGuideItemInstance);
            }
        }

        /// <summary>
        /// Wraps one script in a batch call that throws for retries, and labels errors with the
        /// script name and the case node ID.
        /// </summary>
        public List<ExecuteTaskGuideScriptRecursiveResult> ExecuteTaskGuideScript(ExecuteTaskGuideScriptArgs arg)
        {
            return ExecuteTaskGuideScripts(new ExecuteTaskGuideScriptsArgs
            {
                ScriptArgs = new List<ExecuteTaskGuideScriptArgs> { arg },
                ThrowExceptionForRetry = true,
                ContextDisplayOnError = $"Task guide script '{arg.Name}' on case node id {arg.CaseNodeId}",
                StartRebusTransaction = arg.StartRebusTransaction,
            });
        }

        /// <summary>
        /// A null or empty script list returns an empty result without calling the protected
        /// execution path.
        /// </summary>
        public List<ExecuteTaskGuideScriptRecursiveResult> ExecuteTaskGuideScripts(ExecuteTaskGuideScriptsArgs args)
        {
            if (args.ScriptArgs == null || args.ScriptArgs.Count <= 0)
            {
                return new List<ExecuteTaskGuideScriptRecursiveResult>();
            }

            return ExecuteTaskGuideScripts_Protected(args);
        }
    }
}
