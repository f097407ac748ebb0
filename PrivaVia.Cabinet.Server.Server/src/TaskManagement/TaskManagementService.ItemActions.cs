/*
 * Runs related item actions for a task guide instance and supports them with three helpers: one
 * expands case-typed field values into nested dictionaries of case data, one builds identifier
 * declarations for scripts, and one resolves list rows into record scopes. It also saves and lists
 * assigned dossiers for a task. ExecuteItemActions sends each action by target type: task-linked
 * dossiers per data source row, the case itself, or a dossier found by condition. Dossier targets
 * go through ExecuteScriptActionsOnDossier, which reports why the dossier cannot be used, runs a
 * debug script, or applies the generated script actions. Problems are gathered into a list of
 * per-node error DTOs that is returned to the caller, and the caller-owned affectedTasks and
 * createdCases lists are passed along to be appended to.
 */
#nullable enable

using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Scripting.IronRuby;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.Variants;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using Macaroons;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  public partial class TaskManagementService
  {
    /// <summary>
    /// Replaces case-typed field values in place, first in top-level fields and then in case-typed
    /// record members inside list fields. The chain is: a field's type names a list, and that
    /// list's Type names a record. When CaseReferences is null, everything is left untouched.
    /// ToDictionary throws if two references share a CaseNodeId or two records share a name.
    /// </summary>
    private void ExpandCaseFields(IFieldDefinitions fieldsDataDTO, Dictionary<string, object?> fieldsData)
    {
      if (fieldsDataDTO.CaseReferences == null) return;
      var caseReferencesById = fieldsDataDTO.CaseReferences.ToDictionary(crinfo => crinfo.CaseNodeId);
      // The "case" type is matched case-insensitively here and at the record members, but list
      // declarations are matched to fields by exact type name.
      foreach (var field in fieldsDataDTO.FieldDeclarations.Where(f => f.Type.ToLower() == "case"))
      {
        ExpandCaseField(fieldsData, field.Name, caseReferencesById);
      }
      var recordsByName = fieldsDataDTO.Records.ToDictionary(rd => rd.Name);
      foreach (var list in fieldsDataDTO.Lists)
      {
        string listTypeName = list.Name;
        var recordType = list.Type;
        if (!recordsByName.TryGetValue(recordType, out var record)) continue;

        var casefieldNames = record.Members.Where(f => f.Type.ToLower() == "case").Select(f => f.Name);
        if (!casefieldNames.Any()) continue;

        foreach (var listdecl in fieldsDataDTO.FieldDeclarations.Where(f => f.Type == listTypeName))
        {
          // Only values that are enumerations of string-keyed dictionaries are expanded row by
          // row; list values of any other shape are left as they are.
          if (fieldsData.TryGetValue(listdecl.Name, out object? value) && value is IEnumerable<IDictionary<string, object>> rowSet)
          {
            foreach (var row in rowSet)
            {
              foreach (var fieldname in casefieldNames)
              {
                ExpandCaseField(row, fieldname, caseReferencesById);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// A value that is a boxed long becomes a dictionary. It is built from the referenced case's
    /// data, or is empty when no reference or data exists, and Builtin_CaseId is always set to the
    /// id. Anything else is set to null, including a missing key, an int or a string. Example: 42L
    /// with a reference holding data gives that case's fields plus Builtin_CaseId = 42, while "42"
    /// gives null.
    /// </summary>
    private void ExpandCaseField(IDictionary<string, object?> fieldValues, string caseFieldName, IDictionary<long, FieldsDataDTO.CaseReferenceInfo> caseReferences)
    {
      if (fieldValues.TryGetValue(caseFieldName, out var caseNodeIdObject) && caseNodeIdObject is long caseNodeId)
      {
        Dictionary<string, object?> caseData;
        if (caseReferences.TryGetValue(caseNodeId, out var crinfo) && crinfo.Data != null)
        {
          caseData = GetFieldsData(crinfo.Data);
        }
        else
        {
          caseData = new Dictionary<string, object?>();
        }
        caseData["Builtin_CaseId"] = caseNodeId;
        fieldValues[caseFieldName] = caseData;
      }
      else
      {
        fieldValues[caseFieldName] = null;
      }
    }

    /// <summary>
    /// Builds declarations from the guide's field data, variables, open group ids and form
    /// reference types. When a list row is passed, it returns a child scope that also declares that
    /// row's record members as properties.
    /// </summary>
    public IIdentifierDeclarations GetIdentifierDeclarations(TaskGuideInstance taskGuideInstance, ExtensionRow? record = null)
    {
      var forms = FormHandler.GetFormsForTaskGuide(taskGuideInstance.TaskGuideId);
      var taskguide = TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);
      var infoFields = TaskGuideFieldsService.GetInfoFieldsFromId(taskguide.InfoFieldsXml_Id);
      // Whether variables may refer to other variable identifiers depends on the guide's engine
      // version.
      var allowVariantIdentifiersInVariants = TaskGuideVersion.SupportsFeature(taskguide.EngineVersion, TaskGuideVersion.FeatureType.AllowVariantIdentifiersInVariants);
      // get OpenGroupsList data:
      var groups = GetGroupsData(taskGuideInstance.Id, taskguide.Id);
      var fieldsData = TaskGuideFieldsService.GetFieldsData(new GetFieldsDataArgs() { CaseNodeId = taskGuideInstance.CaseNodeId }, infoFields, false, guide: taskguide);

      // Read access to the case is checked here, and the returned case is used to resolve
      // reference types for the guide's forms.
      var f2Case = new CaseService().VerifyAccessToCase(taskGuideInstance.CaseNodeId, CaseService.AccessTypeEnum.Read);

      var identDeclarations = VarCalculation.CreateIdentifierDeclarations(
          fieldsDataDTO: fieldsData,
          varDTOs: GetVarDTOs(taskguide.Id),
          groupIds: groups.Keys,
          false,
          referenceTypes: GetReferenceTypesWithForms(forms.Select(f => f.FormKey), f2Case),
          allowVarIdentifiersInVars: allowVariantIdentifiersInVariants,
          includePredefinedIdentifiers: true);

      // If a record scope is specifed, we assume that the identifier declarations that we created are used for descending into a related item listing
      // for more information, read the documentation of 'GetRelatedItemListingsRubyRowContext'.
      if (record != null)
      {
        // record.Name is the list field's name. It is resolved field, then list type, then record
        // type, and each First throws InvalidOperationException if a link in that chain is
        // missing.
        var subScopedVariantDeclarations = identDeclarations.CreateNewScope();
        var listType = fieldsData.FieldDeclarations.First(f => f.Name == record.Name).Type;
        var recordType = fieldsData.Lists.First(l => l.Name == listType).Type;
        var relatedItemData = fieldsData.Records.First(r => r.Name == recordType);

        foreach (var fieldDeclaration in relatedItemData.Members)
        {
          subScopedVariantDeclarations.DeclareProperty(fieldDeclaration.Name, fieldDeclaration.Type, false);
        }
        return subScopedVariantDeclarations;
      }

      return identDeclarations;
    }

    /// <summary>
    /// Checks the case allows the operation, validates the task and gets its instance and item,
    /// persists the assignment, and then returns a view item for the new dossier.
    /// </summary>
    public CreateNewAssignedDossierResult CreateNewAssignedDossier(CreateNewAssignedDossierArgs args)
    {
      Condition.Requires(args, "args").IsNotNull();
      CheckCaseForOperation(args.CaseNodeId);

      CheckValidTask(args.CaseNodeId, args.TaskId, out var taskGuideInstance, out var taskGuideItem);

      this.AssignedDossierService.Save(args.CaseNodeId, taskGuideInstance.TaskGuideId, taskGuideInstance.Id, taskGuideItem.ItemKey, args.NodeId, args.AssignedAs, args.ExtensionRowId);

      // This handler, with node access checks on reads turned off, is used only to build the
      // returned view item.
      var dosHandler = new F2SimpleDossierDerivedHandler()
      {
        DisableNodeAccessChecksOnReads = true
      };
      return new CreateNewAssignedDossierResult()
      {
        AssignedDossier = this.AssignedDossierService.CreateAssignedDossierViewItem(args.NodeId, taskGuideInstance.Id, taskGuideItem.ItemKey, args.ExtensionRowId, dosHandler)
      };
    }

    /// <summary>
    /// Read-only counterpart of CreateNewAssignedDossier: it checks only read access to the case
    /// and saves nothing.
    /// </summary>
    public GetAssignedDossiersResult GetAssignedDossiers(GetAssignedDossiersArgs args)
    {
      Condition.Requires(args, "args").IsNotNull();
      CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Read);

      CheckValidTask(args.CaseNodeId, args.TaskId, out var taskGuideInstance, out var taskGuideItem);
      return new GetAssignedDossiersResult()
      {
        AssignedDossiers = this.AssignedDossierService.GetAssignedDossiers(taskGuideInstance.Id, taskGuideItem.ItemKey)
      };
    }

    /// <summary>
    /// Turns an extension row into a list name plus zero-based index, so Position 1 gives index 0.
    /// Returns null when no row exists for the guid.
    /// </summary>
    private RecordScopeSpecifier? GetRecordScope(Guid recordGuid)
    {
      var extensionValue = ExtensionDataRowHandler.GetRowNullable(recordGuid, false);

      if (extensionValue == null)
        return null;

      return new RecordScopeSpecifier(extensionValue.Name, extensionValue.Position - 1);
    }

    /// <summary>
    /// Each action's script actions are generated once and then applied per target. recordGuid,
    /// when given, narrows the work to one list row, and a row that cannot be found is reported as
    /// an error instead of being processed.
    /// </summary>
    internal List<RelatedItemActionErrorsForNodeDTO> ExecuteItemActions(List<ItemAction> updates, Guid? recordGuid, TaskGuideInstance taskGuideInstance, List<CreatedCaseDTO> createdCases,
      List<PendingTaskGuideScript> taskGuideScriptActions, bool allowEditingCase, RubyDebugArgs? rubyArgs, GuideArgs guideArgs, AlertAndLogArgs alertAndLogArgs, List<string> affectedTasks, string? errorContext = null)
    {
      var taskGuideId = taskGuideInstance.TaskGuideId;
      var caseNodeId = taskGuideInstance.CaseNodeId;

      var errors = new List<RelatedItemActionErrorsForNodeDTO>();
      foreach (var item in updates)
      {
        // Null entries in the update list are skipped.
        if (item == null) continue;
        var scriptActions = item.GenerateScriptActions();
        switch (item.TargetType)
        {
          case ActionTargetType.MatterTask:
            var taskGuideItem = TaskGuideItemHandler.GetFromItemKey(taskGuideId, item.TargetKey);
            var task = new GenericHandler<MatterTask>().Get(taskGuideItem.Id);
            affectedTasks.Add(task.ItemKey);

            IEnumerable<Guid> listRowGuids;
            IDictionary<Guid, MatterDynamicListData> dynamicListDatasByRowGuid;
            // For a data-source task there is one pass per loaded extension row, and dynamic list
            // data is keyed by its ExtensionRowId. A null ExtensionRowId or a duplicate key throws
            // here.
            if (task.HasDataSource)
            {
              var dataInfoFields = TaskGuideFieldsService.GetInfoFieldsFromTaskGuideId(taskGuideId);
              var varScope = GetLazyVarCalculationEnvironment(taskGuideInstance, dataInfoFields);
              var extensionRows = task.LoadDataSource(task.DataSourceValue, varScope.Value).Value;

              listRowGuids = extensionRows.Select(record => record.Id).ToList();
              dynamicListDatasByRowGuid = TaskDynamicListDataHandler.Get<MatterDynamicListData>(taskGuideInstance.Id, task.ItemKey).ToDictionary(d => d.ExtensionRowId!.Value);
            }
            else
            {
              // For a task without a data source there is a single pass, and Guid.Empty stands for
              // "no row" both here and in the checks below.
              listRowGuids = new List<Guid>() { Guid.Empty };
              dynamicListDatasByRowGuid = new Dictionary<Guid, MatterDynamicListData>() { { Guid.Empty, TaskDynamicListDataHandler.GetNonListData<MatterDynamicListData>(taskGuideInstance.Id, task.ItemKey) } };
            }

            foreach (var (currentRowGuid, rowCount) in listRowGuids.Select((r, i) => (r, i)))
            {
              // With a recordGuid, only the matching list row is processed. The Guid.Empty pass of
              // a non-list task always runs.
              if (recordGuid.HasValue && currentRowGuid != Guid.Empty && recordGuid != currentRowGuid)
              {
                continue;
              }

              // A row with no dynamic list data, or no active dossier, leaves targetDossier null,
              // which ExecuteScriptActionsOnDossier reports as a missing dossier.
              var dynamicListData = dynamicListDatasByRowGuid.ContainsKey(currentRowGuid) ? dynamicListDatasByRowGuid[currentRowGuid] : null;
              var relationId = dynamicListData?.ActiveDossierNodeId;
              var targetDossier = relationId.HasValue ? DossierHandler.Read(relationId.Value) : null;

              RecordScopeSpecifier? recordToUse;
              // A list row scopes to itself. Otherwise the given recordGuid is used, and if that
              // row cannot be found the error is recorded and this pass is skipped.
              if (currentRowGuid != Guid.Empty)
              {
                recordToUse = GetRecordScope(currentRowGuid);
              }
              else if (recordGuid.HasValue)
              {
                recordToUse = GetRecordScope(recordGuid.Value);
                if (recordToUse is null)
                {
                  errors.Add(RelatedItemActionErrorsForNodeDTO.Create(targetDossier, new List<string>() { _("Could not find value in list") }));
                  continue;
                }
              }
              else
              {
                recordToUse = null;
              }

              var relatedDossierInfo = new RelatedDossierInfo() { RelatedTaskTitle = task.Title, RelatedDossier = targetDossier, RecordScopeSpecifier = currentRowGuid != Guid.Empty ? recordToUse : null };

              // The explicit scope is passed only when recordGuid is set; otherwise the callee
              // falls back to the row scope on relatedDossierInfo. Example: a list task run
              // without recordGuid gets null here and still runs in each row's scope.
              ExecuteScriptActionsOnDossier(caseNodeId, relatedDossierInfo, recordGuid.HasValue ? recordToUse : null, scriptActions, createdCases, taskGuideScriptActions, errors, rubyArgs, guideArgs, alertAndLogArgs, errorContext: errorContext);
            }
            break;
          case ActionTargetType.Case:
            var targetCase = CaseHandler.Read(caseNodeId, false);

            RecordScopeSpecifier? specifier = null;
            // A record scope is resolved only when the case was read. If the row is missing, the
            // error is recorded and break skips this item's case actions.
            if (recordGuid.HasValue && targetCase is not null)
            {
              specifier = GetRecordScope(recordGuid.Value);
              if (specifier is null)
              {
                errors.Add(RelatedItemActionErrorsForNodeDTO.Create(targetCase, new List<string>() { _("Could not find value in list") }));
                break;
              }
            }

            ExecuteScriptActionsOnCase(caseNodeId, targetCase, specifier, scriptActions, createdCases, taskGuideScriptActions, errors, allowEditingCase, rubyArgs, guideArgs, alertAndLogArgs, errorContext: errorContext);
            break;
          case ActionTargetType.Dossier:
            var recordDossier = default(F2Dossier);
            // With LockOnTarget, the first dossier matching the condition is stored for this
            // instance and reused on later runs, even if the condition would now match another. If
            // nothing matches, no lock is stored, so the next run searches again.
            if (item.LockOnTarget)
            {
              var record = FindDossierWhereLockHandler.GetFromConditionNullable(taskGuideInstance.Id, item.TargetCondition);

              if (record == null)
              {
                recordDossier = RelatedItemActionsHelper.FindDossierWhere(item.TargetCondition, taskGuideInstance);
                if (recordDossier != null)
                {
                  FindDossierWhereLockHandler.Create(taskGuideInstance.Id, item.TargetCondition, recordDossier.NodeId);
                }
              }
              else
              {
                recordDossier = DossierHandler.Read(record.DossierNodeId);

                // The stored dossier could not be read, so recordDossier stays null and the
                // actions below report it as not found.
                if (recordDossier == null)
                  Logger.WarnFormat("Could not read dossier previously found from FindDossierWhere condition with LockOnTarget. Dossier node id = '{0}' on related item action on case id '{1}'.", record.DossierNodeId, caseNodeId);
              }
            }
            else
              recordDossier = RelatedItemActionsHelper.FindDossierWhere(item.TargetCondition, taskGuideInstance);

            RecordScopeSpecifier? dossierSpecifier = null;
            if (recordGuid.HasValue && recordDossier is not null)
            {
              dossierSpecifier = GetRecordScope(recordGuid.Value);

              if (dossierSpecifier is null)
              {
                errors.Add(RelatedItemActionErrorsForNodeDTO.Create(recordDossier, new List<string>() { _("Could not find value in list") }));
                break;
              }
            }

            string? condition = item.TargetCondition;
            // The condition is shortened only for error text. Example: a 150-character condition
            // becomes its first 100 characters plus "...".
            if (item.TargetCondition != null && item.TargetCondition.Length > 100) condition = item.TargetCondition.Substring(0, 100) + "...";

            // No RecordScopeSpecifier is set on the info here, so only dossierSpecifier can scope
            // these actions.
            ExecuteScriptActionsOnDossier(caseNodeId, new RelatedDossierInfo { RelatedTargetCondition = condition, RelatedDossier = recordDossier }, dossierSpecifier,
              scriptActions, createdCases, taskGuideScriptActions, errors, rubyArgs, guideArgs, alertAndLogArgs, errorContext: errorContext);
            break;
        }
      }

      return errors;
    }

    /// <summary>
    /// The else-if chain stops at the first problem found: missing info, then missing dossier, then
    /// a dossier moved to another parent, then a missing access result, then a refused edit. Only
    /// when none applies does it run either the debug script or the script actions. Any problem
    /// becomes errorReason and is reported at the end.
    /// </summary>
    private void ExecuteScriptActionsOnDossier(long caseNodeId, RelatedDossierInfo? relatedDossierInfo, RecordScopeSpecifier? recordScopeSpecifier, List<ScriptAction> scriptActions, List<CreatedCaseDTO> createdCases,
      List<PendingTaskGuideScript> taskGuideScriptActions, List<RelatedItemActionErrorsForNodeDTO> errors, RubyDebugArgs? rubyArgs, GuideArgs guideArgs, AlertAndLogArgs alertAndLogArgs, string? errorContext = null)
    {
      string? errorReason = null;
      var dossier = relatedDossierInfo?.RelatedDossier;
      // The edit check runs before the chain, and its null result is what signals an unreadable
      // dossier further down.
      var accessResult = dossier?.CanEditWithResult();

      if (relatedDossierInfo == null)
        errorReason = _("Could not find related dossier.");
      else if (dossier == null)
      {
        if (relatedDossierInfo.RelatedTaskTitle != null)
          errorReason = _("Could not find related dossier that should be created in task '{0}'.", relatedDossierInfo.RelatedTaskTitle);
        else if (relatedDossierInfo.RelatedTargetCondition != null)
          errorReason = _("Could not find related dossier that meets condition: '{0}'.", relatedDossierInfo.RelatedTargetCondition);
        else
          errorReason = _("Could not find related dossier.");
      }
      else if (dossier.parentId != caseNodeId)
      {
        // A dossier whose parent is no longer this case is refused even if it could be edited.
        errorReason = _("Related dossier '{0}' (Id: {1}) was moved away from this case.", dossier.Title, dossier.DocumentNumber);
      }
      else if (accessResult == null)
        errorReason = _("Could not find related dossier '{0}' (Id: {1}).", dossier.Title, dossier.DocumentNumber);
      else if (!accessResult.Can)
        errorReason = accessResult.Message + string.Format(" '{0}' (Id: {1}).", dossier.Title, dossier.DocumentNumber);

      else if (rubyArgs != null)
      {
        // An explicit scope from the caller wins over the row scope carried by relatedDossierInfo.
        var recordScope = recordScopeSpecifier ?? relatedDossierInfo.RecordScopeSpecifier;
        var dossierScriptEnvironment = new DossierScriptActionEnvironment(dossier, recordScope, guideArgs, alertAndLogArgs);
        var scriptRunner = ObjectContainer.PrivaViaInstance.Resolve<IScriptRunner>(); // Manually resolving as the originating RunScript call is coming from the backend Worker service.
        var result = scriptRunner.RunScript(rubyArgs.Language, rubyArgs.Script, rubyArgs.IncludeExtendedPartyData, rubyArgs.IncludeIdentityReferences, rubyArgs.Imports, recordScope, dossierScriptEnvironment.GetDossier(), caseNodeId, guideArgs);
        // The dossier is marked dirty after every debug run, whether or not the script reported
        // errors.
        dossierScriptEnvironment.SetDossierIsDirty();
        if (result.Errors != null) errors.Add(RelatedItemActionErrorsForNodeDTO.Create(dossier, result.Errors));
        // Script output goes back to the caller through rubyArgs.Result.
        rubyArgs.Result = result.Output?.ToString();
      }
      else
      {
        var errorsList = new List<string>();
        var warningsList = new List<string>();
        var recordScope = recordScopeSpecifier ?? relatedDossierInfo.RecordScopeSpecifier;
        var dossierScriptEnvironment = new DossierScriptActionEnvironment(dossier, recordScope, guideArgs, alertAndLogArgs);
        // Script actions run in two passes. First, every action except CaseDefinition runs and the
        // collected changes are written to the dossier. Then the CaseDefinition actions run, and
        // the responsible-person actions are applied last.
        ExecuteScriptActions(caseNodeId, dossierScriptEnvironment, scriptActions.WhereNot(sa => sa is CaseDefinition), createdCases, taskGuideScriptActions, errorsList);
        dossierScriptEnvironment.UpdateDossierWithCollectedScriptActions(errorsList, warningsList, CurrentUserInfo);
        ExecuteScriptActions(caseNodeId, dossierScriptEnvironment, scriptActions.Where(sa => sa is CaseDefinition), createdCases, taskGuideScriptActions, errorsList);
        dossierScriptEnvironment.UpdateDossierWithResponsibleScriptActions(errorsList);

        if (errorsList.Any())
        {
          errors.Add(RelatedItemActionErrorsForNodeDTO.Create(dossier, errorsList));
        }

        // Warnings are not listed one by one; a single generic message is added, which includes
        // errorContext when it is not empty.
        if (warningsList.Any())
        {
          string taskTitleMessage = errorContext.IsNullOrEmpty()
            ? TaskGuideUtility.Serialize("An error occurred during the execution of an automated action.", "")
            : TaskGuideUtility.Serialize("An error occurred during the execution of an automated action: {0}", "", errorContext);
          errors.Add(RelatedItemActionErrorsForNodeDTO.Create(dossier, new List<string>() { taskTitleMessage }));
        }
      }
      // Without a debug script, each script action's own error messages get the reason appended. A
      // debug run gets one message instead. The dossier passed on may be null here.
      if (errorReason != null)
      {
        if (rubyArgs == null)
        {
          Logger.WarnFormat("Related item actions could not be performed. Error reason: " + errorReason);
          errors.Add(RelatedItemActionErrorsForNodeDTO.Create(dossier, scriptActions.SelectMany(sa => sa.GetAndLogErrorMsgs().Select(s => s + " " + errorReason)).ToList()));
        }
        else
        {
          Logger.WarnFormat("Debug script could not be executed. Error reason: " + errorReason);
          errors.Add(RelatedItemActionErrorsForNodeDTO.Create(dossier, new List<string>() { _("Debug script could not be executed: {0}", errorReason) }));
        }
      }
    }
  }
}
