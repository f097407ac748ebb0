/*
 * A task that owns a list of actions and routes their execution and persistence. Web push actions
 * are pushed directly, synchronously or by starting an async push, and their result is final. Any
 * other action runs as an ActionTaskAction whose result still passes through FinalizeAction.
 * PopulateDTO exposes the actions with localized texts, plus their Ruby scripts when debugging is
 * enabled for the case. Save writes the list through TaskBaseActionHandler, and Load takes it from
 * the load arguments.
 */
using PrivaVia.APM;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Instance;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  [Relation((string)null)]
  public abstract class ActionTaskBase : Task
  {
    /// <summary>
    /// Not mapped to a column: Load fills it from the load arguments and Save persists it
    /// separately.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<BaseAction> Actions { get; protected set; }

    /// <summary>
    /// Leaves Actions null until Load assigns it.
    /// </summary>
    public ActionTaskBase() { }

    public ActionTaskBase(TaskConstructorArgs args) : base(args)
    {
      this.Actions = new();
    }

    public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
    {
      base.PopulateDTO(item, args);
      var thisItem = (ActionTaskBaseDTO)item;
      // PendingAsync marks actions whose Id is listed in args.PendingAsyncActionIds.
      thisItem.Actions = this.Actions.Select(a =>
      new TaskActionDTO
      {
        Id = a.Id,
        Title = base.LocalizeForPopulateDTO(a.Title, args),
        Visible = a.Visible,
        Description = base.LocalizeForPopulateDTO(a.Description, args),
        ButtonText = base.LocalizeForPopulateDTO(a.ButtonText, args),
        IsWebPushAction = a is WebPushAction,
        PendingAsync = args.PendingAsyncActionIds.Contains(a.Id),
        Validations = a.Validations.Select(v => v.CreateDTO()).ToList(),
        ReferencedActionName = a.ReferencedActionName
      }).ToArray();

      // For debugging only, item actions are loaded for each ActionTaskAction so their Ruby
      // scripts can be added to RubyDebug, labelled with the action title.
      if (TaskManagementAppSettings.RubyDebugEnabled(f2CaseNumber: null, args.GuideInstance.CaseNodeId))
        foreach (var action in Actions)
          if (action is ActionTaskAction ata)
          {
            var ThisHandler = new ItemActionHandler();
            ata.ItemActions = ThisHandler.GetRecursive(ata.Id, ActionSourceType.TaskAction, ExecuteOnActions.None);
            thisItem.RubyDebug = this.GetRubyScripts(thisItem.RubyDebug, ata.ItemActions, ia => $"Action \"{ata.Title}\"");
          }
    }

    public override void Save(SaveArgs args)
    {
      base.Save(args);
      var taskActionHandler = new TaskBaseActionHandler();
      taskActionHandler.Save(Actions, args.StateValidators);
    }

    public override void Load(TaskLoadArgs args)
    {
      base.Load(args);
      var taskActionHandler = new TaskBaseActionHandler();
      Actions = args.Actions;
      Actions.ForEach(a => a.RegisterExternals(this));
    }

    public TaskActionResult DoAction(TaskGuideInstance taskGuideInstance, TaskGuide guide, BaseAction action, AlertAndLogArgs alertAndLogArgs, TaskActionLogEntryHandler logEntryHandler,
        TaskManagementService tms)
    {
      // Web push actions finish here: the Async and AsyncPolling modes only start the push, and
      // every other mode pushes at once.
      if (action is WebPushAction pushAction)
      {
        APMGlobal.UpdateCurrentTransaction("WebPushAction",
                                           ("Title", action.Title),
                                           ("Name", pushAction.Name),
                                           ("Url", pushAction.Url),
                                           ("Mode", pushAction.Mode.ToString()));

        // start async push with periodic status check
        if (pushAction.Mode is TaskGuideParsing.Definitions.WebPushTaskDefinition.Action.WebPushMode.Async or TaskGuideParsing.Definitions.WebPushTaskDefinition.Action.WebPushMode.AsyncPolling)
          return pushAction.AsyncPushStart(taskGuideInstance, this, alertAndLogArgs.SuppressAlerts, logEntryHandler, guide);

        return pushAction.Push(taskGuideInstance, guide, this, alertAndLogArgs.SuppressAlerts, logEntryHandler, false, null, true);
      }

      APMGlobal.UpdateCurrentTransaction("ActionTaskAction", ("Title", action.Title), ("Name", action.Name));

      // Anything that is not a web push is cast to ActionTaskAction, so another BaseAction subtype
      // would throw InvalidCastException; this task is passed so log entries use its ItemKey.
      return ((ActionTaskAction)action).DoAction(taskGuideInstance, guide, this, alertAndLogArgs, logEntryHandler, tms, null);
    }

    public TaskActionResult FinalizeAction(long caseNodeId, long taskGuideInstanceId, BaseAction action, TaskActionResult preResult,
      EsdhUserInfo usr, TaskActionLogEntryHandler logEntryHandler)
    {
      // Only ActionTaskAction results are finalized, using the task's ItemKey, no record Guid and
      // hidden row numbers.
      if (action is ActionTaskAction ata)
        return ata.FinalizeAction(caseNodeId, taskGuideInstanceId, ItemKey, null, true, preResult, usr, logEntryHandler);
      return preResult; // webpush results are done immediately in DoAction
    }
  }
}
