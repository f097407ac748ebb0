/*
 * Runs a task action's configured item actions and then turns their outcome into a finished result
 * with log entries and alerts. DoAction loads the item actions tied to this action's Id and
 * executes them through TaskManagementService. It saves one failed log entry per error message
 * right away and returns a TaskActionResult wrapping an ItemActionsResult. FinalizeAction takes
 * such a preliminary result, together with any task-guide-script results it carries. It writes log
 * entries for the script outcomes, or a single success entry, saves them, and attaches the stored
 * entries plus every alert log of the guide instance.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PrivaVia.Cabinet.Server.Server.Instance;
using PrivaVia.Product.F2.Common;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  [Relation("TaskGuideActionTaskAction", BaseTypeRelationColumn = "TaskGuideBaseAction_Id")]
  public class ActionTaskAction : BaseAction
  {
    private static ILog Logger = LogManager.GetLogger(typeof(ActionTaskAction));
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    //Dummy constructor needed for Database Column Mapping
    public ActionTaskAction()
    {
    }

    public ActionTaskAction(string title, string visible, string description, List<ItemAction> itemActions, string name, List<ValidationBaseDefinition> validations, string recordType, string buttonText)
        : base(title, visible, description, itemActions, name, validations, recordType, buttonText)
    { }

    /// <summary>
    /// noRowNumberInLog defaults to true, so log entries and the result hide the row number unless
    /// a caller passes false; recordGuid is null when called from ActionTaskBase.
    /// </summary>
    public TaskActionResult DoAction(TaskGuideInstance taskGuideInstance, TaskGuide guide, Task task, AlertAndLogArgs alertAndLogArgs, TaskActionLogEntryHandler logEntryHandler,
        TaskManagementService tms, Guid? recordGuid, bool noRowNumberInLog = true)
    {
      // Used only in debug and warning log text: it names the task when there is one and otherwise
      // the record Guid.
      var caseInfo = task != null ? $"task '{task.Title}'" : $"layout for record Guid = {recordGuid}";

      var ThisHandler = new ItemActionHandler();
      // Item actions are reloaded on every call and stored on this instance, replacing whatever
      // was there, so later reads of ItemActions see this set.
      this.ItemActions = ThisHandler.GetRecursive(this.Id, ActionSourceType.TaskAction, ExecuteOnActions.None);

      ItemActionsResult ret;
      if (ItemActions != null)
      {
        var createdCases = new List<CreatedCaseDTO>();
        var taskGuideScriptActions = new List<PendingTaskGuideScript>();
        var dirtyTasks = new List<string>();
        var guideArgs = new GuideArgs
                        {
                          RubyScriptsExpectFieldValuesAsStrings = guide.RubyScriptsExpectFieldValuesAsStrings,
                          Version = guide.EngineVersion,
                          TransactionalTaskExecution = guide.TransactionalTaskExecution,
                          NgDPMainDocumentType = taskGuideInstance.DefaultNgDPMainDocument
                        };
        Logger.Debug($"Executed action '{Title}' in {caseInfo}.");
        // The lists passed in are filled by ExecuteItemActions, and each returned error entry
        // holds its own list of messages.
        var errors = tms.ExecuteItemActions(ItemActions, recordGuid, taskGuideInstance, createdCases, taskGuideScriptActions, allowEditingCase: true, rubyArgs: null, guideArgs, alertAndLogArgs, dirtyTasks, Title);
        foreach (var message in errors.SelectMany(r => r.Messages))
          Logger.Warn(TaskGuideUtility.TryDeserializeAndLocalize(message, localize: false));
        // One timestamp is shared by all entries from this run, so they carry the same time.
        var when = System.DateTime.Now;
        // Every error message gets its own failed entry, saved immediately rather than returned,
        // and flagged as an unseen alert unless the caller suppresses alerts; two error entries
        // with three messages in all produce three saved entries.
        errors.DoForEach(error => error.Messages.DoForEach(errorMessage => logEntryHandler.Save(new TaskActionLogEntry(
          taskGuideInstanceId: taskGuideInstance.Id,
          itemKey: task?.ItemKey,
          timeStamp: when,
          success: false,
          message: errorMessage,
          user: CurrentUserInfo,
          actionTitle: Title,
          extensionRowId: recordGuid,
          showRowNumber: !noRowNumberInLog,
          actionType: TaskGuideLogType.Action,
          unseenAlert: !alertAndLogArgs.SuppressAlerts))));
        // HasExecutedAny is true when at least one item action is neither a named task-guide
        // script nor a case task-guide-script action; FinalizeAction later uses it to decide on a
        // refresh.
        ret = new ItemActionsResult
        {
          CreatedCases = createdCases,
          TaskGuideScriptActions = taskGuideScriptActions,
          Errors = errors,
          HasExecutedAny = ItemActions.Any(ia => ia.TaskGuideScriptName == null && ia.CaseTaskGuideScriptActionValue == null),
          TransactionalTaskExecution = guide.TransactionalTaskExecution,
          DirtyTasks = dirtyTasks
        };
      }
      else
      {
        Logger.Warn($"Unexpected: Nothing to execute in {caseInfo}, action '{Title}'. Error is ignored.");

        // The empty lists let callers read Errors and the other collections without null checks;
        // DirtyTasks is left unset here.
        ret = new ItemActionsResult
        {
          CreatedCases = new List<CreatedCaseDTO>(),
          Errors = new List<RelatedItemActionErrorsForNodeDTO>(),
          HasExecutedAny = false,
          TaskGuideScriptActions = new List<PendingTaskGuideScript>(),
          TransactionalTaskExecution = guide.TransactionalTaskExecution
        };
      }

      // Success only means that no item-action errors were returned; ItemKey stays null when there
      // is no task.
      var result = new TaskActionResult
      {
        Success = ret.Errors.Any() == false,
        RelatedItemActionsResult = ret,
        TaskGuideInstanceId = taskGuideInstance.Id,
        ItemKey = task != null ? task.ItemKey : default,
        ActionTitle = Title,
        ExtensionRowId = recordGuid,
        ShowRowNumber = !noRowNumberInLog,
        LogType = TaskGuideLogType.Action,
        TransactionalTaskExecution = guide.TransactionalTaskExecution
      };

      return result;
    }

    /// <summary>
    /// Completes an action from a preliminary result: fields are copied from preResult, script
    /// results are turned into log entries, and the entries are saved and returned with all alert
    /// logs. Success depends only on item-action error messages, while script errors affect the log
    /// entries and the result message.
    /// </summary>
    public TaskActionResult FinalizeAction(long caseNodeId, long taskGuideInstanceId, string itemKey, Guid? recordGuid, bool noRowNumberInLog,
        TaskResultBase preResult, EsdhUserInfo usr, TaskActionLogEntryHandler logEntryHandler)
    {
      var result = new TaskActionResult();
      var tms = new TaskManagementService();
      // The guide supplies the key and localizer used for the result message and the log DTOs.
      var guide = tms.GetTaskGuideFromGuideInstanceId(taskGuideInstanceId);

      result.RelatedItemActionsResult = preResult.RelatedItemActionsResult;
      result.TaskGuideScriptRecursiveResults = preResult.TaskGuideScriptRecursiveResults;
      result.DirtyTasks = preResult.DirtyTasks;
      result.SetQualifiedTaskInfo(preResult.QualifiedTaskInfo);
      result.TaskGuideInstanceId = taskGuideInstanceId;
      result.ItemKey = itemKey;
      result.ActionTitle = Title;
      result.ExtensionRowId = recordGuid;
      result.ShowRowNumber = !noRowNumberInLog;
      result.LogType = TaskGuideLogType.Action;
      result.TransactionalTaskExecution = preResult.TransactionalTaskExecution;

      // No need to hold the reference to the preResult anymore, so it may be GC'd sooner
      preResult = null;

      // Flattened item-action error messages; their count alone sets Success below.
      var messages = new List<string>(result.RelatedItemActionsResult.Errors.SelectMany(r => r.Messages));
      var logs = new List<TaskActionLogEntry>();

      var when = System.DateTime.Now;
      // This counts script results, not errors: three results with 2, 0 and 1 errors give 3 here
      // and also a totalErrorCount of 3.
      int numTaskGuideScriptErrors = result.TaskGuideScriptRecursiveResults?.Count ?? 0;
      var totalErrorCount = result.TaskGuideScriptRecursiveResults?.Sum(r => r.Errors.Count()) ?? 0;
      if (totalErrorCount > 0)
      {
        var logged = false;
        foreach (var taskGuideScriptErrors in result.TaskGuideScriptRecursiveResults)
        {
          if (!taskGuideScriptErrors.Errors.IsNullOrEmpty())
          {
            // An alert is raised only when the issuing context does not suppress alerts and the
            // script either ran on a case node other than caseNodeId or was aborted; ErrorMessage
            // is told whether the nodes differ.
            bool show = !taskGuideScriptErrors.IssuingContextSuppressesAlerts && (taskGuideScriptErrors.CaseNodeId != caseNodeId || taskGuideScriptErrors.TaskGuideScriptAborted);
            logs.Add(new TaskActionLogEntry(
                taskGuideInstanceId: taskGuideInstanceId,
                itemKey: taskGuideScriptErrors.IssuingTaskItemKey,
                timeStamp: when,
                success: false,
                message: taskGuideScriptErrors.ErrorMessage(taskGuideScriptErrors.CaseNodeId != caseNodeId),
                user: usr,
                actionTitle: Title,
                extensionRowId: recordGuid,
                showRowNumber: !noRowNumberInLog,
                actionType: TaskGuideLogType.Action,
                unseenAlert: show));
          }
          else
          {
            // Because logged is set after every iteration, an error-free script result is logged
            // here only when it is first in the list, and then without an alert.
            if (!logged)
            {
              var entry = new TaskActionLogEntry(
                  taskGuideInstanceId: taskGuideInstanceId,
                  itemKey: itemKey,
                  timeStamp: when,
                  success: false,
                  message: taskGuideScriptErrors.ErrorMessage(false),
                  user: usr,
                  actionTitle: Title,
                  extensionRowId: recordGuid,
                  showRowNumber: !noRowNumberInLog,
                  actionType: TaskGuideLogType.Action,
                  unseenAlert: false);
              logs.Add(entry);
            }
          }
          logged = true;
        }
      }

      // A refresh is requested when any ordinary item action ran or any script result exists, even
      // an error-free one.
      result.Refresh = result.RelatedItemActionsResult.HasExecutedAny || numTaskGuideScriptErrors > 0;

      result.Success = messages.Count == 0;
      string serializedMessage;
      // With no errors of either kind, the log list, empty at this point, becomes a single success
      // entry.
      if (messages.Count == 0 && totalErrorCount == 0) // 0 errors
      {
        serializedMessage = TaskGuideUtility.Serialize("Executed action '{0}'.", guide.TaskGuideKey, Title);
        logs = new List<TaskActionLogEntry>
        {
          new TaskActionLogEntry(
            taskGuideInstanceId: taskGuideInstanceId,
            itemKey: itemKey,
            timeStamp: when,
            success: true,
            message: serializedMessage,
            user: usr,
            actionTitle: Title,
            extensionRowId: recordGuid,
            showRowNumber: !noRowNumberInLog,
            actionType: TaskGuideLogType.Action,
            unseenAlert: false)
        };
      }
      else // > 0 errors
      {
        serializedMessage = TaskGuideUtility.Serialize("Error during action '{0}'.", guide.TaskGuideKey, Title);
      }

      // The message is serialized with the guide key and title, then localized through the guide
      // for display.
      result.Message = TaskGuideUtility.TryDeserializeAndLocalize(serializedMessage, guide.Localize);

      // Only the entries built here are passed; item-action error entries were already saved in
      // DoAction.
      var dtoLogs = SaveAndRetreiveResultLogs(taskGuideInstanceId, itemKey, logEntryHandler, logs, guide);

      result.LogEntries = dtoLogs;

      // Alert logs cover the whole guide instance, so alerts from other actions are included too.
      var alertLogs = new List<ActionLogEntryDTO>(
        logEntryHandler.GetAllAlertLogsForTaskGuide(taskGuideInstanceId).Select(l => l.PopulateDTO(guide.TaskGuideKey, guide.Localize)));
      result.AlertLogs = alertLogs;

      return result;
    }
  }
}
