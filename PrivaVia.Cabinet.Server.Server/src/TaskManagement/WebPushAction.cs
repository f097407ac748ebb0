/*
 * Runs a task guide action that posts the guide's current field values to an external web service
 * and writes the service's reply back into the case. Push builds the payload from the configured
 * input mappings, submits it synchronously and passes the deserialized reply to
 * HandleWebPushResponse. HandleWebPushResponse turns reply values into record fields, list appends
 * and list row actions, saves them, runs related actions on success and returns a TaskActionResult
 * carrying the stored log entries. AsyncPushStart sends the same payload as a bus command instead
 * and returns at once with PendingAsync set. Request, transport and reply-parsing failures are
 * routed through WebPushFailure, so they still store an error log entry and return Success false.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using PrivaVia.Cabinet.Server.Server.Instance;
    using PrivaVia.Cabinet.Server.Server.Extensions;
    using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
    using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
    using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
    using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
    using PrivaVia.Database.Generic;
    using PrivaVia.Product.F2.Common.TaskManagement;
    using PrivaVia.Product.F2.Common.TaskManagement.Fields;
    using PrivaVia.Product.F2.Common.TaskManagement.Layout;
    using PrivaVia.Product.F2.Common.TaskManagement.Utility;
    using CuttingEdge.Conditions;
    using log4net;
    using global::Ramone;
    using global::Rebus.Bus;
    using PrivaVia.APM;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PrivaVia.Either;
    using PrivaVia.Product.F2.Common.Extensions;
    using PrivaVia.Linq;
    using PrivaVia.F2.UIRules.Utility;
    using System.Xml.Serialization;
    using PrivaVia.ErrorHandling;
    using Newtonsoft.Json;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Cabinet.Server.Server.Variants;
    using static PrivaVia.Product.F2.Common.Extensions.ExtensionListUpdateArgs;
    using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
    using PrivaVia.Utility;
    using static PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers.ExternalRequestHelper;

    [Relation("TaskGuideWebPushAction", BaseTypeRelationColumn = "TaskGuideBaseAction_Id")]
    public class WebPushAction : BaseAction
    {
        /// <summary>
        /// Resolved from the container once per instance; in this class only AsyncPushStart uses
        /// it, to reach the synchronous bus.
        /// </summary>
        private readonly IBus Bus = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        /// <summary>
        /// Payload built by CreateWebPushRequest and handed to ExternalRequestHelper.CreateRequest
        /// for the POST, and to the async command as RequestArgs.
        /// </summary>
        public class WebPushActionRequest
        {
            public string F2SessionId { get; set; }
            public int F2PartyNo { get; set; }
            public int? F2OrganizationNo { get; set; }
            public int? F2ImpersonatorPartyNo { get; set; }
            public string F2Username { get; set; }
            /// <summary>
            /// Carries the case node id of the task guide instance.
            /// </summary>
            public long CaseId { get; set; }
            /// <summary>
            /// Set to -1 when the action runs without a task.
            /// </summary>
            public long TaskId { get; set; }
            public string TaskItemKey { get; set; }
            /// <summary>
            /// Copied from Key, which the constructor requires to be non-blank.
            /// </summary>
            public string ActionKey { get; set; }
            public string Extra { get; set; }
            public ExternalRequestInput[] Inputs { get; set; }
            public ExternalRequestListInput[] ListInputs { get; set; }
        }

        /// <summary>
        /// Shape of the service reply that Push deserializes from the response body and
        /// HandleWebPushResponse applies to the case.
        /// </summary>
        public class WebPushActionResponse
        {
            public class LogEntry
            {
                public DateTime TimeStamp { get; set; }

                public bool Success { get; set; }

                /// <summary>
                /// Must not be null; a null message makes HandleWebPushResponse abandon the reply
                /// with a failure result.
                /// </summary>
                public string Message { get; set; }
            }

            public bool Success { get; set; }

            /// <summary>
            /// When blank, HandleWebPushResponse replaces it with a localized "Executed" or "Error"
            /// text built from the action title.
            /// </summary>
            public string Message { get; set; }

            /// <summary>
            /// Null counts as false; the result still asks for a refresh when related actions
            /// executed.
            /// </summary>
            public bool? Refresh { get; set; }

            public LogEntry[] LogEntries { get; set; }

            /// <summary>
            /// Single values; each name is mapped through Outputs before it is matched to a field.
            /// </summary>
            public Input[] Inputs { get; set; }

            public ListInput[] ListInputs { get; set; }

            public ListAction[] ListActions { get; set; }

            public class Input
            {
                public string Name { get; set; }

                public object Value { get; set; }
            }

            public class ListInput
            {
                public string Name { get; set; }

                /// <summary>
                /// One inner array per list row, each row being name and value pairs.
                /// </summary>
                public Input[][] Values { get; set; }

                /// <summary>
                /// When true, the existing rows of the mapped list are deleted before the reply's
                /// values are saved.
                /// </summary>
                public bool ClearList { get; set; }
            }

            public class ListAction
            {
                public string ListName { get; set; }

                public ListActionType ActionType { get; set; }

                /// <summary>
                /// Field values for the row; Builtin_RecordId and record-scoped variable names
                /// among them are skipped during conversion.
                /// </summary>
                public Input[] RowValues { get; set; }

                /// <summary>
                /// Identifies the row for Update, Replace and Delete; for Append it is overwritten
                /// with a new Guid before the row is built.
                /// </summary>
                public Guid Builtin_RecordId { get; set; }
            }

            /// <summary>
            /// Each value maps to one ExtensionListUpdateArgs action in HandleWebPushResponse; a
            /// value outside these five throws NotImplementedException, which the surrounding catch
            /// turns into a failure result.
            /// </summary>
            public enum ListActionType
            {
                Update,
                Append,
                Replace,
                Delete,
                DeleteList,
            }
        }

        public class WebPushAsyncPollingActionCreateResponse
        {
            public double? EstimatedDuration { get; set; }
            public double? RetryInterval { get; set; }
        }

        public class WebPushAsyncPollingActionPollResponse
        {
            public bool IsFinished { get; set; }
            public WebPushActionResponse FinishedResponse { get; set; }
        }

        /// <summary>
        /// Localizing format delegate taken from FileLocalizer.Default, used for the user-facing
        /// messages below.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebPushAction));

        /// <summary>
        /// Sent to the service as ActionKey and passed as the action key when related actions run.
        /// </summary>
        public string Key { get; protected set; }

        /// <summary>
        /// Passed to the service unchanged in the request's Extra property.
        /// </summary>
        public string Extra { get; protected set; }

        public string Url { get; set; }

        /// <summary>
        /// Handed to the request helper and to the async command together with the URL.
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// DossierMode makes log entries and results use TaskGuideLogType.WebPushAction; any other
        /// mode uses TaskGuideLogType.Webpush.
        /// </summary>
        public TaskGuideParsing.Definitions.WebPushTaskDefinition.Action.WebPushMode Mode { get; set; }

        /// <summary>
        /// Serialized form of the input mappings: comma-separated entries, each of the form
        /// FieldName;ServiceParameter;Expression;Text.
        /// </summary>
        public string Inputs { get; set; }

        /// <summary>
        /// Re-parses Inputs on every read, so callers get a fresh array each time. Each entry needs
        /// at least two parts; the third and fourth are optional. Example: "Amount;amount" gives
        /// FieldName Amount, ServiceParameter amount, and null Expression and Text.
        /// </summary>
        private ExternalRequestInputDefinition[] _Inputs
        {
            get
            {
                return Inputs is not null
                    ? Inputs.Split(',')
                    .Select(input => input.Split(';'))
                    .Select(inputList => new ExternalRequestInputDefinition
                    {
                        FieldName = inputList[0],
                        ServiceParameter = inputList[1],
                        Expression = (inputList.Count() > 2) ? inputList[2] : null,
                        Text = (inputList.Count() > 3) ? inputList[3] : null
                    })
                    .ToArray()
                    : [];
            }
            set
            {
                // Always writes all four parts, so a null Expression or Text is stored as an empty
                // segment. Example: FieldName A, ServiceParameter b with no expression or text
                // becomes "A;b;;" and reads back with empty strings instead of null.
                if (value is not null) Inputs = string.Join(",", value.Select(i => i.FieldName + ";" + i.ServiceParameter + ";" + i.Expression + ";" + i.Text));
            }
        }

        /// <summary>
        /// Serialized form of the output mappings: comma-separated FieldName;ServiceParameter
        /// pairs, used to rename reply names to local field names.
        /// </summary>
        public string Outputs { get; set; }

        /// <summary>
        /// Re-parsed on each read; a null Outputs string yields an empty array, so
        /// GetOutputFieldName then leaves every name as it is.
        /// </summary>
        private ExternalRequestOutputDefinition[] _Outputs
        {
            get
            {
                return Outputs is not null
                    ? Outputs.Split(',')
                    .Select(output => output.Split(';'))
                    .Select(outputList => new ExternalRequestOutputDefinition
                    {
                        FieldName = outputList[0],
                        ServiceParameter = outputList[1],
                    })
                    .ToArray()
                    : Array.Empty<ExternalRequestOutputDefinition>();
            }
            set
            {
                // A null array clears Outputs, which makes later reads return an empty mapping.
                if (value is not null) Outputs = string.Join(",", value.Select(i => i.FieldName + ";" + i.ServiceParameter));
                else Outputs = null;
            }
        }

        /// <summary>
        /// Passed through to the request helper and the async command alongside URL and secret.
        /// </summary>
        public string Receiver { get; set; }

        /// <summary>
        /// Created only on first use, which happens only when related actions report errors.
        /// </summary>
        private Lazy<TaskGuideLogEntryWriter> LazyTtaskGuideLogEntryWriter = new Lazy<TaskGuideLogEntryWriter>(() => new TaskGuideLogEntryWriter());
        private TaskGuideLogEntryWriter TaskGuideLogEntryWriter => LazyTtaskGuideLogEntryWriter.Value;


        // Needed for inheritance typed query
        public WebPushAction()
        {
        }

        /// <summary>
        /// Stores the mapping arrays through the private _Inputs and _Outputs setters, which
        /// flatten them into the Inputs and Outputs strings that are persisted.
        /// </summary>
        public WebPushAction(
            string key,
            string title,
            string visible,
            string description,
            string extra,
            string url,
            string secret,
            WebPushTaskDefinition.Action.WebPushMode mode,
            ExternalRequestInputDefinition[] inputs,
            ExternalRequestOutputDefinition[] outputs,
            string receiver,
            List<ItemAction> itemActions,
            string name,
            List<ValidationBaseDefinition> validations,
            string recordType,
            string buttonText)
            : base(title, visible, description, itemActions, name, validations, recordType, buttonText)
        {
            // Rejects null, empty or whitespace keys by throwing before any property is assigned.
            Condition.Requires(key, nameof(key)).IsNotNullOrWhiteSpace();
            Key = key;

            Extra = extra;
            Url = url;
            Secret = secret;
            Mode = mode;

            Receiver = receiver;
            _Inputs = inputs;

            _Outputs = outputs;
        }

        /// <summary>
        /// Synchronous path: collects input values, sends one POST and applies the reply before
        /// returning. The response object is disposed in the finally block only after
        /// HandleWebPushResponse has read its body.
        /// </summary>
        public TaskActionResult Push(
            TaskGuideInstance taskGuideInstance,
            TaskGuide guide,
            Task task,
            bool suppressAlerts,
            TaskActionLogEntryHandler logEntryHandler,
            bool isSharedActionDeclaration,
            Guid? recordGuid,
            bool noRowNumberInLog)
        {
            var caseNodeId = taskGuideInstance.CaseNodeId;
            var itemKey = task?.ItemKey;

            // Resolves the configured input mappings against the guide instance, optionally scoped
            // to the record given by recordGuid, into plain fields and list fields.
            ExternalRequestHelper.GetInputValues(this._Inputs, taskGuideInstance, guide, recordGuid, out var fields, out var listFields);

            // This exact URL value skips the HTTP call entirely: related actions run, a fixed
            // success entry is logged and a success result is returned.
            if (Url == "f2-automatic-tests")
            {
                var message = "Worked perfectly";
                var guideManagementService = new TaskManagementService();
                // Related actions are looked up by task id when a task is present, and by this
                // action's Id only when there is no task.
                var relatedItemActionsResult = guideManagementService.ExecuteRelatedActionsOnTaskDossier(
                    taskGuideInstance,
                    task?.Id,
                    task is not null ? null : (long?)Id,
                    recordGuid,
                    true,
                    ExecuteOnActions.WebPushAction,
                    new GuideArgs(),
                    new AlertAndLogArgs(itemKey, suppressAlerts),
                    Key);

                // Errors from related actions are written to the task guide log but do not turn
                // the result into a failure.
                if (relatedItemActionsResult.Errors.Any())
                {
                    TaskGuideLogEntryWriter.WriteMany(
                    relatedItemActionsResult.Errors.SelectMany(error => error.Messages),
                    false,
                    new TaskGuideLogEntryWriterArgs(TaskGuideLogType.Webpush, suppressAlerts)
                    .FromTaskGuideInstanceId(taskGuideInstance.Id)
                    .WithTask(itemKey)
                    .WithAction(Id));
                }

                var testActionInfoLogs = SaveAndRetreiveResultLogs(taskGuideInstance.Id, itemKey, logEntryHandler, new[]
                {
                    new TaskActionLogEntry(taskGuideInstance.Id, itemKey, DateTime.Now, true, message, CurrentUserInfo, Title, recordGuid, !noRowNumberInLog, TaskGuideLogType.Webpush, false)
                }, guide);

                // Alert logs are read after the log entry above has been saved, so the list
                // includes it when it raised an alert.
                var testAlertLogs = logEntryHandler.GetAllAlertLogsForTaskGuide(taskGuideInstance.Id)
                    .Select(l => l.PopulateDTO(guide.TaskGuideKey, guide.Localize)).ToList();

                return new TaskActionResult
                {
                    Success = true,
                    Message = message,
                    Refresh = false,
                    PendingAsync = false,
                    RelatedItemActionsResult = relatedItemActionsResult,
                    LogEntries = testActionInfoLogs,
                    AlertLogs = testAlertLogs,
                    TaskGuideInstanceId = taskGuideInstance.Id,
                    ItemKey = itemKey,
                    ActionTitle = Title,
                    ExtensionRowId = recordGuid,
                    ShowRowNumber = !noRowNumberInLog,
                    LogType = TaskGuideLogType.Webpush,
                    TransactionalTaskExecution = guide.TransactionalTaskExecution,
                    DirtyTasks = new DirtyTasksResult(taskGuideInstance.CaseNodeId, relatedItemActionsResult.DirtyTasks)
                };
            }

            // The payload is built before the request so that identity lookups and input values
            // are resolved once.
            var reqArgs = CreateWebPushRequest(caseNodeId, task, fields, listFields);

            // Create the request
            var trySubmit = TryCreateRequest(guide, task, logEntryHandler, reqArgs, Url);
            // Creation errors come back as a failure result rather than an exception; the
            // configured Url is logged because no request object exists yet.
            if (trySubmit.IsFailure)
            {
                Logger.Error($"External request to '{Url}' failed.", trySubmit.FailureResult);
                return WebPushFailure(
                    taskGuideInstance.Id,
                    itemKey,
                    recordGuid,
                    noRowNumberInLog,
                    logEntryHandler,
                    Url,
                    Enumerable.Empty<TaskActionLogEntry>(),
                    trySubmit.FailureResult.Message,
                    guide,
                    suppressAlerts);
            }

            var req = trySubmit.SuccessResult;

            Response<WebPushActionResponse> res = null;
            try
            {
                // The APM span covers only the submit call and tags it with the URL and case node
                // id.
                using (APMGlobal.ExecuteInAPMSpan("WebPush", "web", ("Url", Url), ("CaseNodeId", caseNodeId.ToString())))
                    res = req.Submit<WebPushActionResponse>();
            }
            catch (Exception e)
            {
                res?.Dispose();
                Logger.Error($"External request to '{Url}' failed.", e);
                // Uses the request's resolved URL for the log entry; the exception text becomes
                // the logged error message.
                return WebPushFailure(
                    taskGuideInstance.Id,
                    itemKey,
                    recordGuid,
                    noRowNumberInLog,
                    logEntryHandler,
                    req?.Url.OriginalString,
                    Enumerable.Empty<TaskActionLogEntry>(),
                    e.Message,
                    guide,
                    suppressAlerts);
            }

            try
            {
                // Reached only when Submit returned without throwing; the status code is logged
                // before the body is handled.
                Logger.Info($"External request to '{Url}' succeded with code {res.StatusCode}.");
                return HandleWebPushResponse(
                    taskGuideInstance,
                    guide,
                    task,
                    isSharedActionDeclaration,
                    recordGuid,
                    noRowNumberInLog,
                    logEntryHandler,
                    req?.Url.OriginalString,
                    res.Body,
                    suppressAlerts);
            }
            finally
            {
                res?.Dispose();
            }
        }

        /// <summary>
        /// Starts the push in the background and returns immediately with PendingAsync true. The
        /// task is dereferenced for its Id, so this path needs a task. Inputs are resolved without
        /// a record scope.
        /// </summary>
        public TaskActionResult AsyncPushStart(TaskGuideInstance taskGuideInstance, Task task, bool suppressAlerts, TaskActionLogEntryHandler logEntryHandler, TaskGuide guide)
        {
            var caseNodeId = taskGuideInstance.CaseNodeId;
            var itemKey = task?.ItemKey;

            ExternalRequestHelper.GetInputValues(this._Inputs, taskGuideInstance, guide, null, out var fields, out var listFields);

            var reqArgs = CreateWebPushRequest(caseNodeId, task, fields, listFields);

            // The synchronous bus API from Rebus, so the command is sent before this method
            // continues.
            var sendCommandBus = Bus.Advanced.SyncBus;

            // Carries the caller's identity, session and language so the command handler can act
            // as this user later, plus the URL after MergeUrl and the request payload.
            sendCommandBus.Send(new StartWebPushAsyncActionCommand
            {
                RequestingUserStaffId = CurrentUserInfo.StaffId,
                LogOnUserStaffId = CurrentUserInfo.LogOnUserStaffId,
                F2sessionId = CurrentUserInfo.SessionGuid.Value,
                CaseNodeId = caseNodeId,
                RequestingUserLanguage = CurrentUserInfo.Language,
                TaskId = task.Id,
                ActionId = this.Id,
                Url = MergeUrl(this.Url),
                Secret = this.Secret,
                RequestArgs = reqArgs,
                Receiver = Receiver,
                IsWebPushTask = task is WebPushTask
            });

            // Records that this guide instance has an async push outstanding for this action.
            new WebPushPendingAsyncHandler().CreateOrUpdate(taskGuideInstance.Id, this.Id);

            // The start entry is a success entry with no record id and no row number, logged as
            // WebPushAction.
            var actionInfoLogs = SaveAndRetreiveResultLogs(taskGuideInstance.Id, itemKey, logEntryHandler, new[]
            {
                new TaskActionLogEntry(taskGuideInstance.Id, itemKey, DateTime.Now, true,  _("The asyncronous web push action has been started."), CurrentUserInfo, Title, null, false, TaskGuideLogType.WebPushAction, false)
            }, guide);

            var alertLogs = logEntryHandler.GetAllAlertLogsForTaskGuide(taskGuideInstance.Id)
                .Select(l => l.PopulateDTO(guide.TaskGuideKey, guide.Localize)).ToList();

            // No related actions run at this point, so an empty ItemActionsResult is returned.
            return new TaskActionResult
            {
                Success = true,
                Refresh = false,
                PendingAsync = true,
                Message = string.Format(_("The asyncronous web push action '{0}' has been started."), Title),
                RelatedItemActionsResult = ItemActionsResult.Empty(guide.TransactionalTaskExecution),
                LogEntries = actionInfoLogs,
                AlertLogs = alertLogs,
                TaskGuideInstanceId = taskGuideInstance.Id,
                ItemKey = itemKey,
                ActionTitle = Title,
                ExtensionRowId = null,
                ShowRowNumber = false,
                LogType = TaskGuideLogType.WebPushAction,
                TransactionalTaskExecution = guide.TransactionalTaskExecution
            };
        }

        /// <summary>
        /// Translates the current user and case into the service's identity fields. Staff and
        /// organization ids are converted to their document-search numbers; optional values stay
        /// null when they do not apply.
        /// </summary>
        private WebPushActionRequest CreateWebPushRequest(long caseNodeId, Task task, ExternalRequestInput[] fields, ExternalRequestListInput[] listFields)
        {
            int? impersonatorPartyNo = null;
            // The impersonator number is filled in only when the user is impersonating and a
            // log-on staff id is present.
            if (CurrentUserInfo.IsImpersonating && CurrentUserInfo.LogOnUserStaffId is { } catchSomething)
                impersonatorPartyNo = UserHandler.GetDocSearchIdFromStaffId(catchSomething);

            int? organizationNo = null;
            // Organization number is looked up only when the user has an organization.
            if (CurrentUserInfo.OrganizationId.HasValue)
            {
                organizationNo = EsdhPartyHandler.GetDocSearchIdForDocId(CurrentUserInfo.OrganizationId.Value);
            }

            return new WebPushActionRequest
            {
                F2SessionId = CurrentUserInfo.SessionGuid?.ToString(),
                F2PartyNo = UserHandler.GetDocSearchIdFromStaffId(CurrentUserInfo.StaffId),
                F2Username = CurrentUserInfo.Username,
                F2OrganizationNo = organizationNo,
                F2ImpersonatorPartyNo = impersonatorPartyNo,
                CaseId = caseNodeId,
                TaskId = task?.Id ?? -1L,
                TaskItemKey = task?.ItemKey,
                ActionKey = Key,
                Extra = Extra,
                Inputs = fields,
                ListInputs = listFields
            };
        }

        /// <summary>
        /// Builds the failure result for every error branch. The supplied entries (often the
        /// service log entries gathered so far) are saved together with one new failed entry
        /// holding errorMessage, so partial logs are kept.
        /// </summary>
        private TaskActionResult WebPushFailure(
            long taskGuideInstanceId,
            string itemKey,
            Guid? recordGuid,
            bool noRowNumberInLog,
            TaskActionLogEntryHandler logEntryHandler,
            string url,
            IEnumerable<TaskActionLogEntry> logEntries,
            string errorMessage,
            TaskGuide guide,
            bool suppressAlerts)
        {
            // The new entry raises an alert unless alerts are suppressed; its log type follows
            // Mode as elsewhere.
            var actionInfoLogs = SaveAndRetreiveResultLogs(taskGuideInstanceId, itemKey, logEntryHandler, logEntries.Append(
                new TaskActionLogEntry(taskGuideInstanceId, itemKey, DateTime.Now, false,
                errorMessage, CurrentUserInfo, Title, recordGuid, !noRowNumberInLog, Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode ? TaskGuideLogType.WebPushAction : TaskGuideLogType.Webpush, !suppressAlerts)
            ), guide);

            var alertLogs = logEntryHandler.GetAllAlertLogsForTaskGuide(taskGuideInstanceId)
                .Select(l => l.PopulateDTO(guide.TaskGuideKey, guide.Localize)).ToList();

            return new TaskActionResult
            {
                Success = false,
                Refresh = false,
                Message = _("Error during action '{0}'.", Title),
                PendingAsync = false,

                LogEntries = actionInfoLogs,

                AlertLogs = alertLogs,
                TaskGuideInstanceId = taskGuideInstanceId,

                ItemKey = itemKey,
                ActionTitle = Title,
                ExtensionRowId = recordGuid,
                ShowRowNumber = !noRowNumberInLog,
                LogType = Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode ? TaskGuideLogType.WebPushAction : TaskGuideLogType.Webpush,
                TransactionalTaskExecution = guide.TransactionalTaskExecution
            };
        }

        /// <summary>
        /// Always a POST with the action's Secret, Receiver and the user's language; any exception
        /// from building the request is captured in the returned result instead of being thrown.
        /// </summary>
        public IResult<Request, Exception> TryCreateRequest(
            TaskGuide guide,
            Task task,
            TaskActionLogEntryHandler logEntryHandler,
            WebPushActionRequest reqArgs,
            string url)
        {
            return Result.WithTryCatch(() => ExternalRequestHelper.CreateRequest(url, Secret, "POST", reqArgs, Receiver, CurrentUserInfo.Language));
        }

        /// <summary>
        /// Applies a deserialized reply. Order matters: log entries are collected first, then
        /// values are converted into a record and a list of row actions, lists flagged ClearList
        /// are emptied, everything is saved, and only then are related actions run when the reply
        /// reported success. Values are saved even when the reply reports failure.
        /// </summary>
        public TaskActionResult HandleWebPushResponse(
            TaskGuideInstance taskGuideInstance,
            TaskGuide guide,
            Task task,
            bool isSharedActionDeclaration,
            Guid? recordGuid,
            bool noRowNumberInLog,
            TaskActionLogEntryHandler logEntryHandler,
            string url,
            WebPushActionResponse response,
            bool suppressAlerts)
        {
            // Read once here because each read of _Outputs re-parses the Outputs string.
            var outputs = _Outputs;
            var caseNodeId = taskGuideInstance.CaseNodeId;
            var itemKey = task?.ItemKey;

            var responseLogEntries = new List<TaskActionLogEntry>();

            if (response == null) return WebPushFailure(
                taskGuideInstance.Id,
                itemKey,
                recordGuid,
                noRowNumberInLog,
                logEntryHandler,
                url,
                responseLogEntries,
                "Empty response",
                guide,
                suppressAlerts);

            var success = response.Success;
            var message = response.Message;
            if (string.IsNullOrWhiteSpace(message))
                message = success ? _("Executed action '{0}'.", Title) : _("Error during action '{0}'.", Title);
            var refresh = response.Refresh ?? false;
            var relatedItemActionsResult = ItemActionsResult.Empty(guide.TransactionalTaskExecution);
            // Shared by the promoted-record lookup and the field conversion below.
            var extensionRecordService = new ExtensionRecordService();

            // Collects single values for the case-level save; list rows and promoted-row updates
            // go into extensionRowActions instead.
            var record = new ExtensionRecord();

            var extensionRowActions = new List<ExtensionListUpdateArgs.ListAction>();

            // Any exception while converting the reply ends in a failure result that keeps the
            // service log entries gathered so far.
            try
            {
                // Handle logs from external service
                foreach (var logEntry in response.LogEntries.DefaultEmpty())
                {
                    // Stops at the first entry without a message; entries already converted are
                    // still saved by WebPushFailure.
                    if (logEntry.Message == null)
                    {
                        Logger.Warn($"Handling response from '{(url ?? Url)}' failed. " +
                            "WebpushResponse.Logentries.Message may not be null.");
                        return WebPushFailure(
                            taskGuideInstance.Id,
                            itemKey,
                            recordGuid,
                            noRowNumberInLog,
                            logEntryHandler,
                            url,
                            responseLogEntries,
                            "WebpushResponse.Logentries.Message may not be null.",
                            guide,
                            suppressAlerts);
                    }

                    // Service timestamps are kept; only failed entries raise alerts, and only when
                    // alerts are not suppressed.
                    responseLogEntries.Add(new TaskActionLogEntry(
                        taskGuideInstance.Id,
                        itemKey,
                        logEntry.TimeStamp,
                        logEntry.Success,
                        logEntry.Message,
                        CurrentUserInfo,
                        Title,
                        recordGuid,
                        !noRowNumberInLog,
                        Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode ? TaskGuideLogType.WebPushAction : TaskGuideLogType.Webpush,
                        !logEntry.Success && !suppressAlerts));
                }

                // Adds a summary entry unless the reply succeeded in DossierMode and already
                // carried its own log entries. Example: success in DossierMode with two service
                // entries stores just those two; the same reply in another mode stores three.
                if (!(success && Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode && response.LogEntries is { Length: > 0 }))
                    responseLogEntries.Add(new TaskActionLogEntry(
                        taskGuideInstance.Id,
                        itemKey,
                        DateTime.Now,
                        success,
                        message,
                        CurrentUserInfo,
                        Title,
                        recordGuid,
                        !noRowNumberInLog,
                        Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode ? TaskGuideLogType.WebPushAction : TaskGuideLogType.Webpush,
                        !success && !suppressAlerts
                        ));


                // Handle field values from external service
                var fieldDefinitions = new TaskGuideFieldsService().GetInfoFieldsFromId(guide.InfoFieldsXml_Id);
                // Caches default records per list so repeated appends to the same list fetch the
                // default only once.
                var defaultRecordsForLists = new DefaultRecordCache(fieldDefinitions);

                // Maps a record type name to the names of variables and variants bound to it;
                // values with those names are skipped when rows arrive, so the service cannot
                // overwrite record-scoped variables.
                var recordVarsNames = new Dictionary<string, List<string>>();

                // Variable and variant lookups are only made when the reply carries values to
                // apply.
                if (response.Inputs is not null ||
                    response.ListInputs is not null ||
                    response.ListActions is not null)
                {
                    // Example: a variable Total with record type Order adds "Total" under the key
                    // "Order"; variables without a record type are left out.
                    foreach (var v in new VariableHandler().GetFromTaskGuideId(guide.Id, false)?.Where(v => !String.IsNullOrWhiteSpace(v.RecordType)) ?? new List<Variable>())
                    {
                        if (!recordVarsNames.ContainsKey(v.RecordType)) recordVarsNames.Add(v.RecordType, new List<string>());
                        recordVarsNames[v.RecordType].Add(v.Name);
                    }
                    foreach (var v in new VariantHandler().GetFromTaskGuideId(guide.Id, false)?.Where(v => !String.IsNullOrWhiteSpace(v.RecordType)) ?? new List<PrivaVia.Cabinet.Server.Server.Variants.Variant>())
                    {
                        if (!recordVarsNames.ContainsKey(v.RecordType)) recordVarsNames.Add(v.RecordType, new List<string>());
                        recordVarsNames[v.RecordType].Add(v.Name);
                    }

                    if (response.Inputs is not null)
                    {
                        // When the action ran for a record, values whose names are members of that
                        // record's type go to the record instead of the case.
                        var promotedRecord = GetPromotedRecord(recordGuid, response.ListInputs, extensionRecordService);
                        foreach (var prop in response.Inputs)
                        {
                            if (prop is not null && !string.IsNullOrEmpty(prop.Name))
                                FieldToTypeAndAdd(GetOutputFieldName(outputs, prop.Name), prop.Value, fieldDefinitions, record, promotedRecord, extensionRowActions, recordVarsNames, false, defaultRecordsForLists, extensionRecordService);
                        }
                        // The promoted row is saved through a single update action after all
                        // inputs have been applied to it.
                        if (promotedRecord is not null)
                            extensionRowActions.Add(new ExtensionListUpdateArgs.UpdateAction() { Row = promotedRecord });
                    }

                    if (response.ListInputs is not null)
                    {
                        // List inputs are never routed to the promoted record, so null is passed
                        // and isList makes unknown lists be ignored rather than stored raw.
                        foreach (var listInput in response.ListInputs)
                            FieldToTypeAndAdd(GetOutputFieldName(outputs, listInput.Name), listInput.Values, fieldDefinitions, record, null, extensionRowActions, recordVarsNames, true, defaultRecordsForLists, extensionRecordService);
                    }
                }

                // List actions are applied even when Inputs and ListInputs are null; record
                // variable names may then be empty, so no variables are filtered from their rows.
                if (response.ListActions is not null)
                {
                    foreach (var webPushListAction in response.ListActions)
                    {
                        ExtensionListUpdateArgs.ListAction extrowAction = null;
                        var listName = GetOutputFieldName(outputs, webPushListAction.ListName);
                        switch (webPushListAction.ActionType)
                        {
                            case WebPushActionResponse.ListActionType.Update:
                                extrowAction = new ExtensionListUpdateArgs.UpdateAction
                                {
                                    Row = ConvertListActionRows(webPushListAction, fieldDefinitions, recordVarsNames)
                                };
                                break;
                            case WebPushActionResponse.ListActionType.Append:
                                // Overwriting the id first makes the appended row get a fresh Guid
                                // whatever id the service sent.
                                webPushListAction.Builtin_RecordId = Guid.NewGuid();
                                extrowAction = new ExtensionListUpdateArgs.AppendAction(
                                listName,
                            ConvertListActionRows(webPushListAction, fieldDefinitions, recordVarsNames), defaultRecordsForLists.GetAndCacheDefaultRecord(listName));
                                break;
                            case WebPushActionResponse.ListActionType.Replace:
                                extrowAction = new ExtensionListUpdateArgs.ReplaceAction(
                                ConvertListActionRows(webPushListAction, fieldDefinitions, recordVarsNames), defaultRecordsForLists.GetAndCacheDefaultRecord(listName));
                                break;
                            case WebPushActionResponse.ListActionType.Delete:
                                // Only the row id is needed; the row's values are not converted.
                                extrowAction = new ExtensionListUpdateArgs.DeleteAction
                                {
                                    Id = webPushListAction.Builtin_RecordId
                                };
                                break;
                            case WebPushActionResponse.ListActionType.DeleteList:
                                // The list name is the mapped name, so the service may use its own
                                // parameter name.
                                extrowAction = new ExtensionListUpdateArgs.DeleteListAction
                                {
                                    ExtensionListName = listName
                                };
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                        if (extrowAction is not null)
                            extensionRowActions.Add(extrowAction);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Handling response from '{url ?? Url}' failed.", e);
                return WebPushFailure(
                    taskGuideInstance.Id,
                    itemKey,
                    recordGuid,
                    noRowNumberInLog,
                    logEntryHandler,
                    url,
                    responseLogEntries,
                    e.Message,
                    guide,
                    suppressAlerts);
            }

            // Runs after conversion but before the save, so rows appended by the same reply land
            // in the emptied list.
            if (response.ListInputs is not null)
            {
                // The list rows hang off the case's CaseInfo record, whose id is looked up here.
                var rowId = extensionRecordService.GetRecordId(caseNodeId, "CaseInfo", true).Value;
                var extrowService = new ExtensionDataRowWithXmlHandler();
                foreach (var listInput in response.ListInputs)
                {
                    if (listInput.ClearList)
                        extrowService.DeleteRowsForList(rowId, GetOutputFieldName(outputs, listInput.Name));
                }
            }

            // Save output values
            var guideManagementService = new TaskManagementService();
            // Persists case fields and all queued row actions in one call.
            new TaskGuideFieldsService().SaveFieldsAndVariables(caseNodeId, record, extensionRowActions, ExtensionRecordService.NonvalidatingFieldAccessValidator, guideManagementService, guide);

            if (success)
            {
                // A shared action declaration ties related actions to this action's Id; otherwise
                // they are tied to the task's id.
                var relatedTaskId = (isSharedActionDeclaration ? null : task?.Id);
                var relatedActionId = isSharedActionDeclaration ? (long?)Id : null;
                var alertAndLogArgs = new AlertAndLogArgs(
                    itemKey,
                    suppressAlerts);
                var guideArgs = new GuideArgs { Version = guide.EngineVersion, RubyScriptsExpectFieldValuesAsStrings = guide.RubyScriptsExpectFieldValuesAsStrings, TransactionalTaskExecution = guide.TransactionalTaskExecution, NgDPMainDocumentType = taskGuideInstance.DefaultNgDPMainDocument };

                // Related actions run only after the reply's values are saved, so they see the new
                // data.
                relatedItemActionsResult =
                    guideManagementService.ExecuteRelatedActionsOnTaskDossier(
                        taskGuideInstance,
                        relatedTaskId,
                        relatedActionId,
                        recordGuid,
                        true,
                        ExecuteOnActions.WebPushAction,
                        guideArgs,
                        alertAndLogArgs,
                        this.Key);

                if (relatedItemActionsResult.Errors.Any())
                {
                    TaskGuideLogEntryWriter.WriteMany(
                    relatedItemActionsResult.Errors.SelectMany(error => error.Messages),
                    false,
                    new TaskGuideLogEntryWriterArgs(Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode ? TaskGuideLogType.WebPushAction : TaskGuideLogType.Webpush, suppressAlerts)
                    .FromTaskGuideInstanceId(taskGuideInstance.Id)
                    .WithTask(itemKey)
                    .WithAction(Id));
                }
            }

            // Saves the service and summary entries and returns the stored form used in the
            // result.
            var actionInfoLogs = SaveAndRetreiveResultLogs(
                taskGuideInstance.Id,
                itemKey,
                logEntryHandler,
                responseLogEntries,
                guide);

            // Read after all log writes of this call so alerts raised by them are included.
            var alertLogs = logEntryHandler.GetAllAlertLogsForTaskGuide(taskGuideInstance.Id)
                .Select(l => l.PopulateDTO(guide.TaskGuideKey, guide.Localize)).ToList();

            return new TaskActionResult
            {
                Success = success,
                Message = message,

                Refresh = refresh || relatedItemActionsResult.HasExecutedAny,
                LogEntries = actionInfoLogs,

                AlertLogs = alertLogs,
                RelatedItemActionsResult = relatedItemActionsResult,
                TaskGuideInstanceId = taskGuideInstance.Id,

                ItemKey = itemKey,
                ActionTitle = Title,
                ExtensionRowId = recordGuid,
                ShowRowNumber = !noRowNumberInLog,
                LogType = Mode == WebPushTaskDefinition.Action.WebPushMode.DossierMode ? TaskGuideLogType.WebPushAction : TaskGuideLogType.Webpush,
                TransactionalTaskExecution = guide.TransactionalTaskExecution,
                DirtyTasks = new DirtyTasksResult(caseNodeId, relatedItemActionsResult.DirtyTasks)
            };
        }

        /// <summary>
        /// Renames a service parameter to the local field name using the output mappings. Example:
        /// with Outputs "CaseTitle;title", the name "title" becomes "CaseTitle"; an unmapped name
        /// such as "status" is returned unchanged.
        /// </summary>
        private string GetOutputFieldName(ExternalRequestOutputDefinition[] outputs, string fieldName)
        {
            var output = outputs.FirstOrDefault(o => o.ServiceParameter == fieldName);
            return output?.FieldName ?? fieldName;
        }

        /// <summary>
        /// Builds one row for a list action, keyed by the action's Builtin_RecordId. The row's
        /// record type is found through the mapped list field; values are then validated or
        /// converted against that type's members.
        /// </summary>
        private ExtensionRow ConvertListActionRows(
            WebPushActionResponse.ListAction listAction,
            InfoFieldsDefinition fieldDefinitions,
            Dictionary<string, List<string>> recordVarsNames)
        {
            var row = new ExtensionRow(listAction.Builtin_RecordId);

            // Create ExtensionRow with ExtensionData
            RecordTypeDefinition recordTypeDef = null;
            if (listAction.ListName is not null)
            {
                var mappedListName = GetOutputFieldName(_Outputs, listAction.ListName);
                var listFieldTypeName = (fieldDefinitions.Fields?.FirstOrDefault(f => f.Name == mappedListName))?.Type;
                // An unknown list still produces a row, but without a record type every value is
                // copied without conversion.
                if (listFieldTypeName is null)
                {
                    Logger.Warn($"Unknown list named '{listAction.ListName}' in WebPush response.");
                }
                else
                {
                    // Only list-typed fields provide a record type; any other type leaves
                    // recordTypeDef null.
                    fieldDefinitions.TypeLookup.TryGetValue(listFieldTypeName, out var listType);
                    if (listType is ListTypeDefinition infoFieldListType)
                        recordTypeDef = fieldDefinitions.GetRecordType(infoFieldListType.RecordType);
                }
            }
            var ignoreFields = new List<string> { "Builtin_RecordId" }; // Because we know the ID of the object already we don't want the external service to overwrite it.
            // Record-scoped variable names are skipped only when the record type is known.
            if (recordTypeDef is not null && recordVarsNames.ContainsKey(recordTypeDef.Name))
            {
                ignoreFields.AddRange(recordVarsNames[recordTypeDef.Name]);
            }

            // A list action whose RowValues is null makes this loop throw, which the caller's
            // catch turns into a failure result.
            foreach (var field in listAction.RowValues)
            {
                if (ignoreFields.Contains(field.Name))
                {
                    Logger.Debug($"Got record var '{field.Name}' from the external service. Ignoring it.");
                    continue;
                }

                // Null when the record type is unknown or has no member with this name.
                var fieldType = recordTypeDef is null ? null : recordTypeDef.Members?.FirstOrDefault(f => f.Name == field.Name)?.Type;

                // Values for unknown members are stored as sent.
                if (fieldType == null)
                {
                    row[field.Name] = field.Value;
                    continue;
                }

                // Types defined in the guide's type lookup are handled here; anything else is
                // treated as a built-in type name below.
                if (fieldDefinitions.TypeLookup.TryGetValue(fieldType, out var type))
                {
                    if (type is EnumerationTypeDefinition enumType)
                    {
                        // Enum values must be null or match an item value exactly; for example,
                        // with items Open and Closed, "Open" is accepted and "open" or the number
                        // 1 throws.
                        if (field.Value == null || (field.Value is string && enumType.EnumerationItems.Any(e => e.Value == (string)field.Value)))
                        {
                            row[field.Name] = field.Value;
                            continue;
                        }
                        throw new ParserException($"Field '{field.Name}' with value '{field.Value.ToString()}' cannot be converted to enum type '{enumType.Name}'");
                    }

                    // Other guide-defined types are copied without conversion.
                    row[field.Name] = field.Value;
                    continue;
                }

                // Converts built-in types; unparsable values throw ParserException.
                row[field.Name] = FieldToType(field.Name, field.Value, fieldType);
            }
            return row;
        }

        /// <summary>
        /// Loads the row the action ran for, or returns null when there is no record id, the row no
        /// longer exists, or a list input with the row's list name asks for that list to be
        /// cleared.
        /// </summary>
        private ExtensionRow GetPromotedRecord(Guid? recordGuid, WebPushActionResponse.ListInput[] listInputs, ExtensionRecordService extensionRecordService)
        {
            ExtensionRow promotedRecord = null;
            if (recordGuid != null)
            {
                try
                {
                    // A missing row throws MissingResourceException, which is only logged so that
                    // the push continues without a promoted record.
                    promotedRecord = extensionRecordService.GetRow((Guid)recordGuid, false);
                }
                catch (MissingResourceException)
                {
                    Logger.Info($"Promoted record (Guid = '{recordGuid.Value}') not found after WebPush with Key = '{Key}'");
                }
            }
            // A row in a list that is about to be cleared is dropped so that no update is queued
            // for it.
            if (promotedRecord is not null && listInputs is not null
                && listInputs.Any(l => l.Name == promotedRecord.Name && l.ClearList))
                        promotedRecord = null;

            return promotedRecord;
        }

        /// <summary>
        /// Converts one reply value and places it. The type comes from knownType first, then from
        /// the promoted record's member, then from the case-level field definitions. Lists become
        /// one append action per row; other values go into the promoted row or the target record
        /// through AddToRecord.
        /// </summary>
        private void FieldToTypeAndAdd(
            string name,
            object field,
            InfoFieldsDefinition fieldDefinitions,
            ExtensionRecord targetRecord,
            ExtensionRow promotedRecord,
            List<ExtensionListUpdateArgs.ListAction> extensionRowActions,
            Dictionary<string, List<string>> recordVarsNames,
            bool isList,
            DefaultRecordCache defaultRecordsForLists,
            ExtensionRecordService extensionRecordService,
            string knownType = null)
        {
            MemberFieldDefinition promotedMemberField = null;
            if (promotedRecord != null)
            {
                var promotedListName = promotedRecord.Name;
                // Looks up the record type of the promoted row's list to see whether this name is
                // one of its members.
                var promotedRecordType = fieldDefinitions.GetRecordTypeFromListName(promotedListName, true);
                promotedMemberField = promotedRecordType.Members.FirstOrDefault(f => f.Name == name);
            }

            var type = knownType
                ?? promotedMemberField?.Type
                ?? (fieldDefinitions.Fields?.FirstOrDefault(f => f.Name == name))?.Type;

            // With no type, an unknown list is dropped, while an unknown single value is stored as
            // sent.
            if (type == null)
            {
                if (isList)
                {
                    Logger.Warn($"Unknown list named '{name}' in WebPush response. The list is ignored.");
                    return;
                }

                Logger.Info($"Unknown field named '{name}' in WebPush response. The value is added as it is (type is {field?.GetType()?.Name ?? "<null>"}).");
                targetRecord[name] = field;
                return;
            }

            if (fieldDefinitions.TypeLookup.TryGetValue(type, out var infoType))
            {
                // Enums are validated, not converted: null or an exact item value passes, anything
                // else throws ParserException.
                if (infoType is EnumerationTypeDefinition enumType)
                {
                    if (field == null || (field is string && enumType.EnumerationItems.Any(e => e.Value == (string)field)))
                    {
                        AddToRecord(name, field, targetRecord, promotedRecord, promotedMemberField);
                        return;
                    }
                    throw new ParserException($"Field '{name}' with value '{field.ToString()}' cannot be converted to enum type '{enumType.Name}'");
                }

                if (infoType is ListTypeDefinition listInfoType)
                {
                    // Only an Input[][] value is accepted for a list-typed field.
                    if (field is WebPushActionResponse.Input[][] rows)
                    {
                        var recordType = fieldDefinitions.GetRecordType(listInfoType.RecordType);
                        // Registers the list on the target record before its rows are queued as
                        // appends.
                        targetRecord.RegisterList(name);
                        foreach (var row in rows)
                        {
                            // Each incoming row gets a new Guid; any Builtin_RecordId sent by the
                            // service is skipped below.
                            var listRow = new ExtensionRow(Guid.NewGuid());
                            foreach (var prop in row)
                            {
                                if (prop.Name == "Builtin_RecordId")
                                {
                                    Logger.Debug("Got record property 'Builtin_RecordId' from the external service. Ignoring it.");
                                    continue;
                                }

                                // Record-scoped variable names are skipped so the service cannot
                                // set them.
                                if (recordVarsNames.ContainsKey(recordType.Name) && recordVarsNames[recordType.Name].Contains(prop.Name))
                                {
                                    Logger.Debug($"Got record var '{prop.Name}' from the external service. Ignoring it.");
                                    continue;
                                }

                                var fieldType = recordType.Members.FirstOrDefault(f => f.Name == prop.Name)?.Type;

                                // Recurses with the member's type as knownType and the new row as
                                // the target; a member the record type does not define has a null
                                // type and falls back to the case-level field lookup.
                                FieldToTypeAndAdd(
                                    prop.Name,
                                    prop.Value,
                                    fieldDefinitions,
                                    listRow,
                                    null,
                                    extensionRowActions,
                                    recordVarsNames,
                                    false,
                                    defaultRecordsForLists,
                                    extensionRecordService,
                                    fieldType);
                            }
                            // Every row is queued as an append to this list, together with its
                            // cached default record.
                            extensionRowActions.Add(new ExtensionListUpdateArgs.AppendAction(name, listRow, defaultRecordsForLists.GetAndCacheDefaultRecord(name)));
                        }
                        return;
                    }

                    throw new ParserException($"Field '{name}' cannot be converted to a list. Expected 'List<Input>'. Got type '{field.GetType()}'.");
                }

                // Guide-defined types other than enums and lists are not supported here; the
                // exception ends in a failure result.
                throw new NotImplementedException();
            }

            // Reached only for types missing from the type lookup, which FieldToType treats as
            // built-in names.
            var value = FieldToType(name, field, type);
            AddToRecord(name, value, targetRecord, promotedRecord, promotedMemberField);
        }

        /// <summary>
        /// A value goes into the promoted row only when the name is a member of that row's record
        /// type; otherwise it goes into the case-level record.
        /// </summary>
        private void AddToRecord(string name, object field, ExtensionRecord targetRecord, ExtensionRow promotedRecord, MemberFieldDefinition promotedMemberField)
        {
            if (promotedMemberField is not null)
                promotedRecord[name] = field;
            else
                targetRecord[name] = field;
        }

        /// <summary>
        /// Converts a raw reply value to the CLR type of a built-in field type. Values that already
        /// have the target type pass through; other values are parsed from their string form. Every
        /// failure, unsupported types included, surfaces as ParserException.
        /// </summary>
        private object FieldToType(string name, object field, string typeName)
        {
            // Null becomes false for Bool fields and null for every other type.
            if (field == null)
            {
                if (IdentifierDeclarations.TryParseBuiltinTypeName(typeName,out var res))
                {
                    if (res.BaseType == PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Bool)
                        return false;
                }
                return null;
            }
            try
            {
                // Not being in the try's scope would let parse errors escape raw; inside it, any
                // exception is rethrown as ParserException with the field name and value.
                if (IdentifierDeclarations.TryParseBuiltinTypeName(typeName, out var res))
                    switch (res.BaseType)
                    {
                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Bool:
                            if (field is bool) return field;
                            return bool.Parse(field.ToString());

                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Integer:
                            // int or long values pass through as they are; other values go through
                            // long.Parse. Example: 5 stays the int 5, and "42" becomes the long
                            // 42.
                            if (field is long or int) return field;
                            return long.Parse(field.ToString());

                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Double:
                            if (field is double) return field;
                            return double.Parse(field.ToString());

                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Decimal:
                            if (field is decimal) return field;
                            return decimal.Parse(field.ToString());

                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Date:
                            if (field is DateTime) return field;
                            // DateTime.Parse uses the current culture, so the accepted date
                            // formats follow the server's culture settings.
                            return DateTime.Parse(field.ToString());
                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.String:
                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Text:
                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.PhoneNumber:
                        case PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.EMail:
                            // Every text-like type stores the value's string form, so a number 7
                            // becomes "7".
                            return field.ToString();
                        default:
                            throw new NotImplementedException();
                    }
                else
                {
                    // The type name "case", in any letter case, is coerced through the case
                    // reference type.
                    if (typeName.ToLower() == "case")
                    {
                        return TaskManagementReferenceTypes.CaseReferenceType.ReferenceTypeDefinition.Coerce(name, field, false);
                    }

                }
                // Any other non-built-in type name reaches this throw, which the catch below
                // reports as a parse error.
                throw new NotImplementedException();
            }
            catch (Exception)
            {
                // field is known to be non-null here because null returns earlier.
                throw new ParserException($"Field '{name}' with type '{typeName}' with value '{field.ToString()}' could not be parsed.");
            }
        }

        private class ExtensionRowForAdd
        {
            public ExtensionRow Row { get; set; }

            public string ListName { get; set; }
        }
    }
}
