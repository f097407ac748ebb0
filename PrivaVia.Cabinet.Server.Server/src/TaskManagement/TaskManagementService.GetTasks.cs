/*
 * Handles the task-guide requests for a case: saving info-field data and then running the actions
 * triggered by a save, building task data for the client, saving group setup with an audit trail,
 * clearing log alerts and reading logs, combined group-task save and read, deleting assigned
 * dossiers, and running or finalizing layout actions. Most public methods first run an access
 * check (CheckCaseAccess or CheckCaseForOperation). They then resolve the task guide instance
 * through CheckValidTask or CheckValidTaskGuide, whose out values every later step uses.
 * SaveGroupTask chains the field save and the setup save in that order, and AugmentScope prepares
 * the list-row scope used when validating field access.
 */
using System.Linq;
using CuttingEdge.Conditions;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Comparison;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Extensions;
using System;
using System.Security;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  public partial class TaskManagementService
  {
    /// <summary>
    /// Merges the inner scope into a new copy of the outer scope. When a key exists in both and
    /// both values are row lists, inner rows replace outer rows with the same "#RecordId" and are
    /// placed at the end. Otherwise the inner value replaces the outer one. Example: outer "L"
    /// holds rows with ids 1 and 2, and inner "L" holds 2' and 3. Row 2' removes 2, giving {1, 2'},
    /// and row 3 is then added, giving {1, 2', 3}. Every row compared must have a "#RecordId" key,
    /// or the indexer throws.
    /// </summary>
    private Dictionary<string, object> AugmentScope(
            Dictionary<string, object> innerScope,
            Dictionary<string, object> outerScope)
    {
      // The outer row lists are never changed in place. Each pass rebuilds the list with
      // Where/ToList before Add, so the caller's outer scope stays as it was.
      var updatedScope = new Dictionary<string, object>(outerScope);

      foreach (var entry in innerScope.ToList())
      {
        if (outerScope.ContainsKey(entry.Key) &&
            entry.Value is List<Dictionary<string, object>> newRows &&
            updatedScope[entry.Key] is List<Dictionary<string, object>> existingRows)
        {
          foreach (var row in newRows)
          {
            // Comparison uses object.Equals, so boxed ids of equal value match. If two inner rows
            // share an id, the later one wins.
            existingRows = existingRows
              .Where(r => !Equals(row["#RecordId"], r["#RecordId"]))
              .ToList();
            existingRows.Add(row);

          }

          // Update the updatedScope with the modified rows
          updatedScope[entry.Key] = existingRows;
        }
        else
        {
          // If the key doesn't exist in outerScope or the values are not row lists, take the inner value directly
          updatedScope[entry.Key] = entry.Value;
        }
      }

      return updatedScope;
    }

    /// <summary>
    /// Find and execute the related post actions for a case process and return the result object with def and ruby execution result.
    /// </summary>
    /// <param name="args">Save arguments, case node ID and task ID for the relevant task</param>
    public PrivaVia.Product.F2.Common.TaskManagement.SaveFieldDataAndExecuteResult SaveInfoFieldsDataAndExecuteRelatedActions(PrivaVia.Product.F2.Common.TaskManagement.SaveFieldDataAndExecuteArgs args)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();

      var saveArgs = args.SaveArgs;
      // The node id in the save data takes precedence. args.CaseNodeId is used only when there is
      // no save data.
      var caseNodeId = saveArgs?.Data.NodeId ?? args.CaseNodeId;

      // Resolves the task guide instance and the task that every later step in this method relies
      // on.
      CheckValidTask(caseNodeId, args.TaskId, out var taskGuideInstance, out var task);

      var taskGuide = TaskGuideHandler.Get(task.TaskGuide_Id);

      if (saveArgs != null)
      {
        // Gathers only the rows appended by list actions, as (list name, row) pairs. A null
        // ListActions yields an empty list, so the scope built from it is still valid.
        var listsWithModifiedFields_RowListItemKeyAndRow = saveArgs.ListActions?.OfType<ExtensionListUpdateArgs.AppendAction>()
          .Select(v => (v.ExtensionListName, v.Row))
          .ToList() ?? new List<(string, ExtensionRow)>();

        var scopeForFieldListFilters = BuildScopeFromRows(listsWithModifiedFields_RowListItemKeyAndRow);
        var scopeForFieldListFiltersFromDB = BuildScopeFromDTO(saveArgs.Data.Lists.ToList());
        // Appended rows are layered over the lists carried in the save data. Each appended row
        // therefore replaces a stored row with the same record id before field access is
        // validated.
        var updatedScope = AugmentScope(scopeForFieldListFilters, scopeForFieldListFiltersFromDB);

        var infoFieldAccessValidator =
          new TaskGuideFieldAccessValidator(
            this, caseNodeId, taskGuideInstance.Id, taskGuide, saveArgs.Data.Record, updatedScope);
        // The validator is built over the merged scope and the saved record, and
        // SaveInfoFieldsData uses it while saving.
        SaveInfoFieldsData(saveArgs, infoFieldAccessValidator);
      }
      else
      {
        // With no field data to save, the only check before running actions is a write-access
        // check on the case.
        CheckCaseAccess(caseNodeId, Case.CaseService.AccessTypeEnum.Write, true);
      }

      // Engine settings come from the task guide definition, and the main document type comes from
      // this case's instance.
      var guideArgs = new GuideArgs
      {
        Version = taskGuide.EngineVersion,
        RubyScriptsExpectFieldValuesAsStrings = taskGuide.RubyScriptsExpectFieldValuesAsStrings,
        TransactionalTaskExecution = taskGuide.TransactionalTaskExecution,
        NgDPMainDocumentType = taskGuideInstance.DefaultNgDPMainDocument
      };

      var callerInfo = task.ItemKey;
      var alertAndLogArgs = new AlertAndLogArgs(callerInfo, false);
      // Runs the actions bound to the Save trigger for this task. The two nulls and the settings
      // above are passed through unchanged.
      var actionResult = ExecuteRelatedActionsOnTaskDossier(taskGuideInstance, task.Id, null, null,
        args.AllowEditingCase, ExecuteOnActions.Save, guideArgs, alertAndLogArgs);

      //Write related errors to database log
      if (actionResult.Errors?.Any() ?? false)
      {
        // Each error can hold several messages. They are flattened and written as error log
        // entries tagged with the instance id and the task's item key.
        this.TaskGuideLogEntryWriter.WriteMany(actionResult.Errors.SelectMany(error => error.Messages), false, new TaskGuideLogEntryWriterArgs(TaskGuideLogType.Error, false).FromTaskGuideInstanceId(taskGuideInstance.Id).WithTask(task.ItemKey));
      }

      // The result also carries the refreshed log positions and the dirty tasks reported by the
      // action run, so the client can update them.
      var result = new PrivaVia.Product.F2.Common.TaskManagement.SaveFieldDataAndExecuteResult()
      {
        RelatedItemActionsResult = actionResult,
        UpdatedLogPositions = TaskActionLogEntryHandler.GetLogPositionInfo(taskGuideInstance.Id).ToList(),
        TaskGuideInstanceId = taskGuideInstance.Id,
        ItemKey = task.ItemKey,
        TransactionalTaskExecution = taskGuide.TransactionalTaskExecution,
        DirtyTasks = new DirtyTasksResult(caseNodeId, actionResult.DirtyTasks)
      };
      result.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, task.ItemKey);
      return result;
    }

    public PrivaVia.Product.F2.Common.TaskManagement.GetTasksResult GetTasks(PrivaVia.Product.F2.Common.TaskManagement.GetTasksArgs arg)
    {
      // Loads the requested tasks for the client. Data shared by all tasks is fetched once before
      // the loop, and each task is then built from it.
      Condition.Requires(arg, nameof(arg)).IsNotNull();

      var caseNodeId = arg.CaseNodeId;
      CheckCaseAccess(caseNodeId, Case.CaseService.AccessTypeEnum.Read, false);

      TaskGuideInstance taskGuideInstance;
      CheckValidTaskGuide(caseNodeId, arg.TaskGuideId, out taskGuideInstance);

      var result = new PrivaVia.Product.F2.Common.TaskManagement.GetTasksResult()
      {
        Tasks = new List<TaskDTO>()
      };

      var infoFields = this.TaskGuideFieldsService.GetInfoFieldsFromCaseNodeId(caseNodeId);

      var extensionRecordService = this.ExtensionRecordService;
      // The case's extension info is read once and captured by the Lazy below. BuildTask receives
      // the same object, so both use one read.
      var untrackedCaseExtensionCache = extensionRecordService.GetCaseInfo(caseNodeId, true, false, false);

      var getVarCalculationResult = GetLazyVarCalculationEnvironment(taskGuideInstance, infoFields, false, false, new Lazy<ExtensionRecordDTO>(() => untrackedCaseExtensionCache));

      var guide = this.TaskGuideHandler.Get(arg.TaskGuideId);
      var links = this.LinkHandler.GetLinksForTaskGuide(guide.Id);
      // Group references are loaded only when the guide's engine version supports group-based
      // visibility. Otherwise an empty list is used.
      var groups = TaskGuideVersion.SupportsFeature(guide.EngineVersion, TaskGuideVersion.FeatureType.UseGroupReferencesForVisibility) ?
        GroupReferenceHandler.GetGroupReferencesForTaskGuide(guide.Id) : new List<GroupReference>();

      // Converted to a HashSet because every task built below looks it up.
      var pendingAsyncActionIds = new WebPushPendingAsyncHandler().GetActionIdsFromTaskGuideInstance(taskGuideInstance.Id).ToHashSet();

      // The delegate exists only when Ruby debugging is enabled for this case. Otherwise BuildTask
      // receives null.
      Func<string, List<RubyDebugActionReference>> getReferencedLayoutActions = TaskManagementAppSettings.RubyDebugEnabled(null, caseNodeId)
        ? (xml) => this.GetReferencedLayoutActions(xml, this.GetLayoutActionDTOs(guide, pendingAsyncActionIds), this.TaskGuideFieldsService.GetInfoFieldsFromId(guide.InfoFieldsXml_Id))
        : null;

      // When more than three tasks are requested, all item instances of the instance are fetched
      // in one call. Otherwise null is passed to GetItemInstance.
      var getItemInstances = arg.TaskRefs.Count > 3
        ? this.TaskGuideItemInstanceHandler.GetFromTaskGuideInstance(taskGuideInstance.Id)
        : null;

      foreach (var tuple in arg.TaskRefs)
      {
        var task = LoadTaskForClientGetTasks(taskGuideInstance, infoFields, getVarCalculationResult, tuple.TaskId, tuple.TaskTag);
        // References whose task fails to load are skipped, so the result can hold fewer tasks than
        // were requested.
        if (task != null)
        {
          var links_ = BuildLinks(task, links);
          var descriptionDocuments = BuildDescriptionDocuments(task.DescriptionDocumentId);
          var groups_ = BuildGroupReferences(task, groups);

          var taskForClient = BuildTask(task, groups_, links_, descriptionDocuments, getReferencedLayoutActions, pendingAsyncActionIds, false, taskGuideInstance, GetItemInstance(taskGuideInstance.Id, task.ItemKey, getItemInstances), guide.Localize, infoFields, untrackedCaseExtensionCache, getVarCalculationResult);
          result.Tasks.Add(taskForClient);
        }
      }

      return result;
    }

    public PrivaVia.Product.F2.Common.TaskManagement.SetupDTO SaveSetup(PrivaVia.Product.F2.Common.TaskManagement.SaveSetupArgs arg)
    {
      // Public entry point. It always runs the case operation check and resolves the instance
      // itself.
      return SaveSetupInternal(arg, true);
    }

    /// <summary>
    /// checkCaseAccess is false when the caller has already checked the case. A passed
    /// taskGuideInstance skips the second validation.
    /// </summary>
    private PrivaVia.Product.F2.Common.TaskManagement.SetupDTO SaveSetupInternal(PrivaVia.Product.F2.Common.TaskManagement.SaveSetupArgs arg, bool checkCaseAccess, TaskGuideInstance taskGuideInstance = null)
    {
      var caseNodeId = arg.CaseNodeId;

      if(checkCaseAccess)
        this.CheckCaseForOperation(caseNodeId);

      if (taskGuideInstance == null)
        CheckValidTaskGuide(caseNodeId, arg.GuideId, out taskGuideInstance);

      // When a lock key is given, the current user must own it.
      if (arg.LockKey != null)
        DocumentEditorsHandler.VerifyDocumentKeyOwned(arg.LockKey, CurrentUserInfo);

      var lastStoredDetails = ReadGroups(taskGuideInstance.TaskGuideId, taskGuideInstance.Id);
      // Copied into new Group objects so that the Activate calls below, which change the stored
      // groups, do not alter this snapshot used for the audit comparison.
      var lastStored = lastStoredDetails.KeyToGroupMap.Values
        .Concat(lastStoredDetails.KeyToExclGroupMap.SelectMany(g => g.Value.Groups))
        .Select((g) => new Group(g.Id, g.Key, g.Title, g.Active));

      var lastStoredMap = new Dictionary<string, Group>();
      // If a key appears more than once, the first occurrence is kept.
      foreach (var lastStostedGroup in lastStored)
        if (!lastStoredMap.ContainsKey(lastStostedGroup.Key))
          lastStoredMap.Add(lastStostedGroup.Key, lastStostedGroup);

      foreach (var group in arg.Groups)
      {
        // A key belonging to an exclusive group activates that member and deactivates all its
        // siblings, regardless of group.Active. Keys found in neither map are ignored.
        if (lastStoredDetails.KeyToExclGroupMap.ContainsKey(group.Key))
        {
          var exclGroup = lastStoredDetails.KeyToExclGroupMap[group.Key];

          foreach (var subGroup in exclGroup.Groups)
          {
            if (subGroup.Key == group.Key)
              subGroup.Activate(true);
            else
              subGroup.Activate(false);
          }
        }
        else if (lastStoredDetails.KeyToGroupMap.ContainsKey(group.Key))
        {
          var foundGroup = lastStoredDetails.KeyToGroupMap[group.Key];
          foundGroup.Activate(group.Active);
        }
      }

      // Persists the activation flags changed above on the objects read at the start.
      UpdateGroupInstances(taskGuideInstance.Id, lastStoredDetails.Groups);

      var currentStoredDetails = ReadGroups(taskGuideInstance.TaskGuideId, taskGuideInstance.Id);
      // Re-read after the update and reduced to one entry per key, to match the snapshot map.
      var currentStored = currentStoredDetails.KeyToGroupMap.Values.Concat(currentStoredDetails.KeyToExclGroupMap.SelectMany(g => g.Value.Groups)).Distinct(EqualityComparers.FromValueSelector<Group>(g => g.Key)).ToList();

      foreach (var cur in currentStored)
      {
        var last = lastStoredMap[cur.Key];
        // An audit entry with the old and new Active values is written only for groups whose flag
        // actually changed.
        if (last.Active != cur.Active)
        {
          var archiveLogId = LogDB.WriteUpdatedTaskGuideGroupActive(CurrentUserInfo, caseNodeId, cur.Title + PrivaVia.Product.F2.Common.TaskManagement.TaskGuideUtility.LocalizationContext(taskGuideInstance.TaskGuideKey));
          LogDB.ArchiveLogDetails(archiveLogId, "TaskGuideGroup",
            "Active", last.Active.ToString(), cur.Active.ToString());
        }
      }

      // Returns the setup as freshly read, with no access check because it was handled above.
      var storedSetup = GetSetupInternal(new PrivaVia.Product.F2.Common.TaskManagement.GetSetupArgs { GuideId = taskGuideInstance.TaskGuideId, CaseNodeId = caseNodeId }, false, taskGuideInstance);
      return storedSetup;
    }

    public PrivaVia.Product.F2.Common.TaskManagement.RemoveLogAlertResult RemoveTaskGuideAlert(PrivaVia.Product.F2.Common.TaskManagement.RemoveLogAlertArgs arg)
    {      
      // Removes the alerts for arg.Id and returns the affected log entries. Dates are localized
      // only when a guide definition is found and asks for it.
      CheckCaseAccess(arg.CaseNodeId, Case.CaseService.AccessTypeEnum.Read, false);
      var taskguideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(arg.CaseNodeId, true);
      var taskGuideDef = GetTaskGuideFromCaseNodeId(arg.CaseNodeId, false);
      bool localizeDateTimeItem = taskGuideDef?.Localize ?? false;

      var result = new PrivaVia.Product.F2.Common.TaskManagement.RemoveLogAlertResult()
      {
        LogsWithRemovedAlerts = this.TaskActionLogEntryHandler.FindAndRemoveLogAlerts(arg.Id).Select(e => e.PopulateDTO(taskguideInstance.TaskGuideKey, localizeDateTimeItem)).ToList()
      };
      
      return result;
    }

    public PrivaVia.Product.F2.Common.TaskManagement.RemoveAllLogAlertsResult RemoveAllLogAlerts(PrivaVia.Product.F2.Common.TaskManagement.RemoveAllLogAlertsArgs args)
    {
      CheckCaseAccess(args.CaseNodeId, Case.CaseService.AccessTypeEnum.Read, false);
      var taskguideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(args.CaseNodeId, true);
      var taskGuideDef = GetTaskGuideFromCaseNodeId(args.CaseNodeId, false);
      bool localizeDateTimeItem = taskGuideDef?.Localize ?? false;

      // Alerts are removed first, so the full log list returned afterwards already reflects the
      // removal.
      this.TaskActionLogEntryHandler.RemoveAllLogAlertsFromTaskGuide(taskguideInstance.Id);

      var taskguideLogs = this.TaskActionLogEntryHandler.GetAllLogEntriesForTaskGuide(taskguideInstance.Id);
      var taskGuideLogsDTO = taskguideLogs.Select(log => log.PopulateDTO(taskguideInstance.TaskGuideKey, localizeDateTimeItem)).ToList();

      var result = new PrivaVia.Product.F2.Common.TaskManagement.RemoveAllLogAlertsResult()
      {
        TaskGuideLogs = taskGuideLogsDTO
      };
      return result;
    }

    public PrivaVia.Product.F2.Common.TaskManagement.GetTaskGuideLogsResult GetTaskGuideLogs(PrivaVia.Product.F2.Common.TaskManagement.GetTaskGuideLogsArgs args)
    {      
      CheckCaseAccess(args.CaseNodeId, Case.CaseService.AccessTypeEnum.Read, false);
      // Validates the guide with the check used for log retrieval and resolves the instance whose
      // log entries are returned.
      CheckValidTaskGuideForLogsRetreival(args.CaseNodeId, args.TaskGuideId, out var taskguideInstance);
      var taskGuideDef = GetTaskGuideFromCaseNodeId(args.CaseNodeId, false);
      bool localizeDateTimeItem = taskGuideDef?.Localize ?? false;
      var logs = this.TaskActionLogEntryHandler.GetAllLogEntriesForTaskGuide(taskguideInstance.Id);                  
      var logsDTO = logs.Select(log => log.PopulateDTO(taskguideInstance.TaskGuideKey, localizeDateTimeItem)).ToList();
      var result = new PrivaVia.Product.F2.Common.TaskManagement.GetTaskGuideLogsResult()
      {
        Logs = logsDTO
      };
      return result;
    }

    #region Group task

    public PrivaVia.Product.F2.Common.TaskManagement.SaveGroupTaskResult SaveGroupTask(PrivaVia.Product.F2.Common.TaskManagement.SaveFieldDataAndExecuteArgs fieldsArgs, PrivaVia.Product.F2.Common.TaskManagement.SaveSetupArgs setupArgs)
    {
      // The operation check and the guide validation use the setup arguments. The field save then
      // runs its own checks on fieldsArgs.
      this.CheckCaseForOperation(setupArgs.CaseNodeId);
      CheckValidTaskGuide(setupArgs.CaseNodeId, setupArgs.GuideId, out var taskGuideInstance);

      // Fields are saved and their actions run before the setup is saved. The setup save reuses
      // the validated instance and skips the case check already done.
      var fieldsResult = this.SaveInfoFieldsDataAndExecuteRelatedActions(fieldsArgs);
      var setupResult = this.SaveSetupInternal(setupArgs, false, taskGuideInstance);

      return new PrivaVia.Product.F2.Common.TaskManagement.SaveGroupTaskResult
      {
        FieldsResult = fieldsResult,
        SetupResult = setupResult
      };
    }

    public PrivaVia.Product.F2.Common.TaskManagement.GetFullGroupTaskDataResult GetGroupTaskData(PrivaVia.Product.F2.Common.TaskManagement.GetFieldsDataArgs fieldsArgs, PrivaVia.Product.F2.Common.TaskManagement.GetSetupGroupsArgs setupArgs)
    {
      // Both argument objects carry their own case node id, so read access is checked for each.
      CheckCaseAccess(fieldsArgs.CaseNodeId, Case.CaseService.AccessTypeEnum.Read, false);
      CheckCaseAccess(setupArgs.CaseNodeId, Case.CaseService.AccessTypeEnum.Read, false);

      CheckValidTaskGuide(setupArgs.CaseNodeId, setupArgs.GuideId, out var taskGuideInstance);

      var fieldsResult = this.GetInfoFieldsData(fieldsArgs);
      var setupResult = this.GetSetupGroupsInternal(setupArgs, false, taskGuideInstance);

      return new PrivaVia.Product.F2.Common.TaskManagement.GetFullGroupTaskDataResult
      {
        FieldsResult = fieldsResult,
        SetupResult = setupResult
      };
    }

    #endregion

    public PrivaVia.Product.F2.Common.TaskManagement.DeleteAssignedDossierResult DeleteAssignedDossier(PrivaVia.Product.F2.Common.TaskManagement.DeleteAssignedDossierArgs arg)
    {
      Condition.Requires(arg, nameof(arg)).IsNotNull();

      this.CheckCaseForOperation(arg.CaseNodeId);
      CheckValidTask(arg.CaseNodeId, arg.TaskId, out var taskGuideInstance, out var item);

      // Deletes the dossier assignment identified by the node and extension row for this task's
      // item key.
      this.AssignedDossierService.Delete(arg.CaseNodeId, taskGuideInstance.TaskGuideId, taskGuideInstance.Id, item.ItemKey, arg.NodeId, arg.ExtensionRowId);

      // Success is true whenever Delete returns without throwing.
      return new PrivaVia.Product.F2.Common.TaskManagement.DeleteAssignedDossierResult
      {
        Success = true
      };
    }

    public PrivaVia.Product.F2.Common.TaskManagement.TaskActionResult LayoutAction(PrivaVia.Product.F2.Common.TaskManagement.LayoutActionArgs args)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();

      var caseNodeId = args.CaseNodeId;
      this.CheckCaseForOperation(caseNodeId);

      TaskGuideInstance taskGuideInstance;
      // With a task id, the instance comes from validating the task. Without one, it is looked up
      // from the case node.
      if (args.TaskId.HasValue)
      {
        CheckValidTask(caseNodeId, args.TaskId.Value, out taskGuideInstance, out var item);
      }
      else
      {
        taskGuideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
      }
      
      // The action is looked up as the type chosen by IsWebPushAction. An action that is not
      // found, or that has no owning task guide, is rejected.
      var action = this.CommonBaseActionHandler.GetAction(args.Id, args.IsWebPushAction ? typeof(WebPushAction) : typeof(ActionTaskAction));
      if (action == null)
      {
        throw new PrivaVia.ErrorHandling.ValidationException($"Unknown action with ID '{args.Id}'.");
      }

      if (!action.TaskGuide_Id.HasValue)
      {
        throw new PrivaVia.ErrorHandling.ValidationException($"Invalid global action with ID '{args.Id}'. It should have a foreign key TaskGuide_Id.");
      }

      // The guide is taken from the action's own TaskGuide_Id, not from the instance.
      var taskGuide = TaskGuideHandler.Get(action.TaskGuide_Id.Value);

      var task = args.TaskId.HasValue ? this.TaskHandler.Get(args.TaskId.Value) : null;

      // Row numbers are left out of the log when there is no record, or when the caller asks for
      // that.
      var noRowNumberInLog = !args.RecordGuid.HasValue || args.NoRowNumberInLog;

      PrivaVia.Product.F2.Common.TaskManagement.TaskActionResult result;
      if (action is WebPushAction webPushAction)
      {
        // Async and polling web pushes only start the push here. Other modes push synchronously
        // with the record and the logging choice.
        if(webPushAction.Mode == TaskGuideParsing.Definitions.WebPushTaskDefinition.Action.WebPushMode.Async || webPushAction.Mode == WebPushTaskDefinition.Action.WebPushMode.AsyncPolling)
          result = webPushAction.AsyncPushStart(taskGuideInstance, task, false, this.TaskActionLogEntryHandler, taskGuide);
        else
          result = webPushAction.Push(taskGuideInstance, taskGuide, task, false, this.TaskActionLogEntryHandler, true, args.RecordGuid, noRowNumberInLog);
      }
      else if (action is ActionTaskAction actionTaskAction)
      {
        result = actionTaskAction.DoAction(taskGuideInstance, taskGuide, task, new AlertAndLogArgs(task?.ItemKey, false), this.TaskActionLogEntryHandler, this, args.RecordGuid, noRowNumberInLog);
      }
      else
      {
        // Any action type other than the two handled above is rejected.
        throw new InvalidOperationException();
      }

      return result;
    }

    public PrivaVia.Product.F2.Common.TaskManagement.TaskActionResult FinalizeLayoutAction(PrivaVia.Product.F2.Common.TaskManagement.LayoutActionArgs args, PrivaVia.Product.F2.Common.TaskManagement.TaskActionResult preResult)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();

      TaskGuideInstance taskGuideInstance;
      string itemKey = null;
      this.CheckCaseForOperation(args.CaseNodeId);

      var caseNodeId = args.CaseNodeId;

      // itemKey stays null when no task id is given, and FinalizeAction receives it as such.
      if (args.TaskId.HasValue)
      {
        CheckValidTask(caseNodeId, args.TaskId.Value, out taskGuideInstance, out var item);
        itemKey = item.ItemKey;
      }
      else
      {
        taskGuideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
      }      

      var action = this.CommonBaseActionHandler.GetAction(args.Id, args.IsWebPushAction ? typeof(WebPushAction) : typeof(ActionTaskAction));
      if (action == null)
      {
        throw new PrivaVia.ErrorHandling.ValidationException($"Unknown action with ID '{args.Id}'.");
      }

      if (!action.TaskGuide_Id.HasValue)
      {
        throw new PrivaVia.ErrorHandling.ValidationException($"Invalid global action with ID '{args.Id}'. It should have a foreign key TaskGuide_Id.");
      }

      // Only action-task actions have a finalize step. For web push actions, preResult is returned
      // unchanged.
      var result = action is ActionTaskAction actionTaskAction
        ? actionTaskAction.FinalizeAction(caseNodeId, taskGuideInstance.Id, itemKey, args.RecordGuid, args.NoRowNumberInLog, preResult, this.CurrentUserInfo, this.TaskActionLogEntryHandler)
        : preResult;

      // An executed-action entry is written to the case log for every finalized call, whichever
      // action type it was.
      LogDB.WriteExecutedTaskAction(this.CurrentUserInfo, args.CaseNodeId, PrivaVia.Product.F2.Common.TaskManagement.TaskGuideUtility.Serialize("'{0}' (in list layout)", taskGuideInstance.TaskGuideKey, action.Title));

      return result;
    }
  }
}
