/*
 * Completes, uncompletes and executes task guide tasks on a case, toggles whether an item is
 * ignored, saves info field data and builds script scopes from extension list rows. CompleteTask,
 * UnCompleteTask and ExecuteTask share one flow. They check the case and the task, build GuideArgs
 * and AlertAndLogArgs from the task guide and its instance, and run the related actions for one
 * trigger on the task dossier. They then log the change, raise a domain event and write any action
 * errors to the task guide log. ExecuteScriptActionsOnCase checks access to a case before it
 * either runs one Ruby script or runs a list of script actions. Errors are collected into lists
 * the caller supplies rather than thrown.
 */
using System.Collections;
using System.Text.Json;
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.StringUtility;
using log4net;
using PrivaVia.Utility;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Scripting.IronRuby;
using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEvents;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.APM;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.Variants;
using CPort.Domain;
using CuttingEdge.Conditions;
using static PrivaVia.Cabinet.Server.Server.Extensions.ExtensionRecordService;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement {
	public partial class TaskManagementService {

		/// <summary>
		/// Nothing happens when relatedCase is null or there are no script actions. Every failure
		/// is appended to the caller's errors list instead of being thrown, so callers must inspect
		/// that list afterwards.
		/// </summary>
		private void ExecuteScriptActionsOnCase(long caseNodeId, F2Case relatedCase, RecordScopeSpecifier recordScopeSpecifier, List<ScriptAction> scriptActions, List<CreatedCaseDTO> createdCases, List<PendingTaskGuideScript> taskGuideScriptActions, List<RelatedItemActionErrorsForNodeDTO> errors, bool allowEditingCase, RubyDebugArgs rubyArgs, GuideArgs guideArgs, AlertAndLogArgs alertAndLogArgs, string errorContext = null) {
			if (relatedCase != null && scriptActions != null && scriptActions.Count > 0) {

				// A null read is reported the same way as missing write access. It is the first of
				// three guards that each return before any script or action runs.
				var readCase = this.CaseService.Read(relatedCase.NodeId, true, false);
				if (readCase == null) {
					// Each script action's own error messages get the reason appended, so one
					// refused case can produce several messages, one per message the actions
					// report.
					var reason = _("User with staff id: {0} doesn't have write access to the case", CurrentUserInfo.StaffId);

					errors.Add(RelatedItemActionErrorsForNodeDTO.Create(relatedCase, scriptActions
						.SelectMany(sa => sa.GetAndLogErrorMsgs().Select(s => s + " " + reason)).ToList()));
					return;
				}
				else if (!readCase.UserHasWriteAccess) {
					var reason = _("User with staff id: {0} doesn't have write access to case with nodeid: {1}", CurrentUserInfo.StaffId, relatedCase.NodeId);

					errors.Add(RelatedItemActionErrorsForNodeDTO.Create(readCase, scriptActions
						.SelectMany(sa => sa.GetAndLogErrorMsgs().Select(s => s + " " + reason)).ToList()));
					return;
				}
				else if (!allowEditingCase) {
					// Callers pass the negation of DisallowEditingCase here, so a caller that
					// disallows editing gets this refusal for every action on the case.
					var reason = _("Case '{0}' (case number: {1}) is open for editing on another tab; complete editing first.", readCase.Title, readCase.F2CaseNumber);

					errors.Add(RelatedItemActionErrorsForNodeDTO.Create(readCase, scriptActions
						.SelectMany(sa => sa.GetAndLogErrorMsgs().Select(s => s + " " + reason)).ToList()));
					return;
				}

				// When Ruby arguments are given, the script actions themselves are not executed;
				// only the script runs. Its output is handed back through rubyArgs.Result, and the
				// return keeps control out of the action branch.
				if (rubyArgs != null) {
					var scriptRunner = ObjectContainer.PrivaViaInstance.Resolve<IScriptRunner>();
					var result       = scriptRunner.RunScript(rubyArgs.Language, rubyArgs.Script, rubyArgs.IncludeExtendedPartyData, rubyArgs.IncludeIdentityReferences, rubyArgs.Imports, recordScopeSpecifier, null, caseNodeId, guideArgs);

					// Script errors are recorded against the case, but the output is still copied.
					// A null Output leaves Result null.
					if (result.Errors != null) errors.Add(RelatedItemActionErrorsForNodeDTO.Create(readCase, result.Errors));
					rubyArgs.Result = result.Output?.ToString();
					return;
				}
				else {
					// ExecuteScriptActions fills allScriptActionErrors. The update step receives
					// both lists, and only the first list's messages reach the caller verbatim.
					var allScriptActionErrors = new List<string>();
					var otherScriptActionErrors = new List<string>();
					// The environment pairs the freshly read case with the metadata-edit check of
					// the passed-in case, and it carries the guide and alert settings into every
					// action.
					var env = new CaseScriptActionEnvironment(readCase, relatedCase.CanEditCaseMetadataWithResult(), recordScopeSpecifier, guideArgs, alertAndLogArgs);
					ExecuteScriptActions(caseNodeId, env, scriptActions, createdCases, taskGuideScriptActions, allScriptActionErrors);
					// This runs only after every action has executed, so it sees the complete list
					// of collected actions and execution errors.
					env.UpdateCaseWithCollectedScriptActions(scriptActions, allScriptActionErrors, otherScriptActionErrors, CurrentUserInfo);

					if (allScriptActionErrors.Any()) {
						errors.Add(RelatedItemActionErrorsForNodeDTO.Create(readCase, allScriptActionErrors));
					}
					if (otherScriptActionErrors.Any()) {
						// The individual messages in otherScriptActionErrors are not passed on.
						// One generic message replaces them, and it includes errorContext when
						// that is non-empty.
						var msg = errorContext.IsNullOrEmpty() ? TaskGuideUtility.Serialize("An error occurred during the execution of an automated action.", "") : TaskGuideUtility.Serialize("An error occurred during the execution of an automated action: {0}", "", errorContext);
						errors.Add(RelatedItemActionErrorsForNodeDTO.Create(readCase, new List<string> { msg }));
					}
				}
			}
		}

		/// <summary>
		/// Actions run in sequence against one shared environment. A failing action does not stop
		/// later ones, and created cases and pending task guide scripts are appended to the
		/// caller's lists for later handling.
		/// </summary>
		private void ExecuteScriptActions(long caseNodeId, ScriptActionEnvironment env, IEnumerable<ScriptAction> scriptActions, List<CreatedCaseDTO> createdCases, List<PendingTaskGuideScript> taskGuideScriptActions, List<string> errors) {
			foreach (var sa in scriptActions) {
				var result = sa.Execute(caseNodeId, env);

				if (!result.Success)       errors.AddRange(result.ErrorMsgs);
				if (result.CreatedCases != null) createdCases.AddRange(result.CreatedCases);
				if (result.TaskGuideScriptAction != null) {
					Logger.Debug($"Collected pending task guide script '{result.TaskGuideScriptAction.ScriptName}' (case nodeid '{result.TaskGuideScriptAction.CaseNodeId}') for script execution queue");
					taskGuideScriptActions.Add(result.TaskGuideScriptAction);
				}
			}
		}

		/// <summary>
		/// The task is marked complete only if the TaskComplete related actions succeed, or if the
		/// caller chooses to ignore their errors. The event, the error logging and the result
		/// follow in either case.
		/// </summary>
		public CompleteTaskResult CompleteTask(CompleteTaskArgs args) {
			Condition.Requires(args, nameof(args)).IsNotNull();
			var caseNodeId = args.CaseNodeId;
			CheckCaseForOperation(caseNodeId);
			CheckValidTask(caseNodeId, args.TaskId, out var taskGuideInstance, out var task, typeof(Task));

			var itemInstance = GetItemInstance(taskGuideInstance.Id, task.ItemKey);
			var taskGuide    = this.TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);
			// The engine version, the string-valued field setting and the transactional flag come
			// from the task guide definition, while the main document type comes from this
			// instance.
			var guideArgs    = new GuideArgs {
				Version                       = taskGuide.EngineVersion,
				RubyScriptsExpectFieldValuesAsStrings = taskGuide.RubyScriptsExpectFieldValuesAsStrings,
				TransactionalTaskExecution    = taskGuide.TransactionalTaskExecution,
				NgDPMainDocumentType          = taskGuideInstance.DefaultNgDPMainDocument
			};
			var alertAndLogArgs = new AlertAndLogArgs(task.ItemKey, args.SuppressAlerts);
			// Related actions run before the status changes, so their errors decide whether the
			// completion is stored.
			var result = ExecuteRelatedActionsOnTaskDossier(taskGuideInstance, task.Id, null, null, !args.DisallowEditingCase, ExecuteOnActions.TaskComplete, guideArgs, alertAndLogArgs);

			// For example, two action errors with IgnoreRelatedItemActionErrors false leave the
			// item incomplete and unsaved. The result then reports IsComplete false together with
			// the two errors.
			if (result.Errors.Count == 0 || args.IgnoreRelatedItemActionErrors) {
				itemInstance.CompleteTask();
				TaskGuideItemInstanceHandler.CreateOrUpdate(itemInstance);

				var id = LogDB.WriteChangedTaskCompletionStatus(CurrentUserInfo, caseNodeId, task.Title + TaskGuideUtility.LocalizationContext(taskGuide.TaskGuideKey));
				// The archived detail records the IsComplete transition from False to True for the
				// log entry just written.
				LogDB.ArchiveLogDetails(id, "TaskGuideTaskItem", "IsComplete", false.ToString(), true.ToString());
			}

			string externalMessageMerged = null;
			// The merged message stays null when the task has no external message. The event below
			// receives it either way.
			if (task.ExternalMessage != null) {
				var mergeTable = GetExternalMessageMergeData();
				externalMessageMerged = TextMerge.Merge(task.ExternalMessage, mergeTable, false, false, true);
			}

			// This is raised even when the completion above was skipped because of action errors.
			PrivaVia.Utility.DomainEvents.Raise(new TaskCompletedDomainEvent(CurrentUserInfo, task, externalMessageMerged));

			if (result.Errors?.Any() == true) {
				TaskGuideLogEntryWriter.WriteMany(result.Errors.SelectMany(error => error.Messages), false,
					new TaskGuideLogEntryWriterArgs(TaskGuideLogType.Complete, args.SuppressAlerts)
						.FromTaskGuideInstanceId(taskGuideInstance.Id)
						.WithTask(task.ItemKey));
			}

			var ctResult = new CompleteTaskResult {
				IsComplete                 = itemInstance.IsComplete,
				RelatedItemActionsResult   = result,
				TaskGuideInstanceId        = taskGuideInstance.Id,
				ItemKey                    = task.ItemKey,
				TransactionalTaskExecution = taskGuide.TransactionalTaskExecution,
				DirtyTasks                 = new DirtyTasksResult(caseNodeId: caseNodeId, dirtyTaskItemKeys: result.DirtyTasks)
			};
			ctResult.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, task.ItemKey, null);

			return ctResult;
		}

		/// <summary>
		/// This mirrors CompleteTask with the TaskUncomplete trigger and a reversed archive
		/// transition. It takes the localization key from the instance and does not merge any
		/// external message.
		/// </summary>
		public CompleteTaskResult UnCompleteTask(CompleteTaskArgs args) {
			Condition.Requires(args, nameof(args)).IsNotNull();
			var caseNodeId = args.CaseNodeId;
			CheckCaseForOperation(caseNodeId);
			CheckValidTask(caseNodeId, args.TaskId, out var taskGuideInstance, out var task, typeof(Task));

			var itemInstance = GetItemInstance(taskGuideInstance.Id, task.ItemKey);
			var taskGuide    = this.TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);
			var guideArgs    = new GuideArgs {
				Version                       = taskGuide.EngineVersion,
				RubyScriptsExpectFieldValuesAsStrings = taskGuide.RubyScriptsExpectFieldValuesAsStrings,
				TransactionalTaskExecution    = taskGuide.TransactionalTaskExecution,
				NgDPMainDocumentType          = taskGuideInstance.DefaultNgDPMainDocument
			};
			var alertAndLogArgs = new AlertAndLogArgs(task.ItemKey, args.SuppressAlerts);
			var result = ExecuteRelatedActionsOnTaskDossier(taskGuideInstance, task.Id, null, null, !args.DisallowEditingCase, ExecuteOnActions.TaskUncomplete, guideArgs, alertAndLogArgs);

			if (result.Errors.Count == 0 || args.IgnoreRelatedItemActionErrors) {
				itemInstance.UnCompleteTask();
				TaskGuideItemInstanceHandler.CreateOrUpdate(itemInstance);

				var id = LogDB.WriteChangedTaskCompletionStatus(CurrentUserInfo, caseNodeId, task.Title + TaskGuideUtility.LocalizationContext(taskGuideInstance.TaskGuideKey));
				LogDB.ArchiveLogDetails(id, "TaskGuideTaskItem", "IsComplete", true.ToString(), false.ToString());
			}

			// This is raised whether or not the uncompletion was stored.
			PrivaVia.Utility.DomainEvents.Raise(new TaskUnCompletedDomainEvent(CurrentUserInfo, task));

			if (result.Errors?.Any() == true) {
				TaskGuideLogEntryWriter.WriteMany(result.Errors.SelectMany(error => error.Messages), false,
					new TaskGuideLogEntryWriterArgs(TaskGuideLogType.UnComplete, args.SuppressAlerts)
						.FromTaskGuideInstanceId(taskGuideInstance.Id)
						.WithTask(task.ItemKey));
			}

			var ctResult = new CompleteTaskResult {
				IsComplete                 = itemInstance.IsComplete,
				RelatedItemActionsResult   = result,
				TaskGuideInstanceId        = taskGuideInstance.Id,
				ItemKey                    = task.ItemKey,
				TransactionalTaskExecution = taskGuide.TransactionalTaskExecution,
				DirtyTasks                 = new DirtyTasksResult(caseNodeId: caseNodeId, dirtyTaskItemKeys: result.DirtyTasks)
			};
			ctResult.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, task.ItemKey, null);

			return ctResult;
		}

		/// <summary>
		/// Executes the given task on a case. Or performs a status quo operation if another user is also executing the task for the case and is ahead.
		/// </summary>
		/// <param name="args">Use the appropriate implementations of <see cref="ExecuteTaskArgs"/> to get the result you want</param>
		/// <returns>An <see cref="ExecuteTaskResult"/> that may or may not contain results data, depending on whether the result was a new execution, an old execution or a status quo operation. The relevant implementation would be <see cref="ExecuteTaskNewExecutionResult"/>, <see cref="ExecuteTaskPastExecutionResult"/> and <see cref="ExecuteTaskStatusQuoOperationResult"/> respecitvely.</returns>
		public ExecuteTaskResult ExecuteTask(ExecuteTaskArgs args) {
			Condition.Requires(args, nameof(args)).IsNotNull();
			var caseNodeId = args.CaseNodeId;
			CheckCaseForOperation(caseNodeId);
			CheckValidTask(caseNodeId, args.TaskId, out var taskGuideInstance, out var taskGuideItem);
			// The info field definitions are loaded once and shared by the variable environment,
			// task loading and execution.
			var infoFieldDefinitions = TaskGuideFieldsService.GetInfoFieldsFromTaskGuideId(taskGuideInstance.TaskGuideId);

			var varCalcEnv = GetLazyVarCalculationEnvironment(taskGuideInstance, infoFieldDefinitions, true, false);
			var task       = LoadTaskForExecute(taskGuideInstance, infoFieldDefinitions, varCalcEnv, args.TaskId);
			// The APM transaction is tagged with the task title and the runtime type name of the
			// loaded task.
			APMGlobal.UpdateCurrentTransaction(null, (nameof(Task.Title), task.Title), ("Type", task.GetType()?.Name));

			var taskGuide = this.TaskGuideHandler.Get(task.TaskGuide_Id);
			// The task runs its own execution and sets Status, which decides whether related
			// actions follow.
			var result    = task.ExecuteTask(args, taskGuideInstance, infoFieldDefinitions, varCalcEnv);

			// FormCreation related actions run only for a new execution. Any other status gets an
			// empty result carrying the transactional flag, so the lines below can read DirtyTasks
			// and Errors without checking for null.
			if (result.Status == ExecuteTaskResult.StatusType.NewExecution) {
				var guideArgs  = new GuideArgs { RubyScriptsExpectFieldValuesAsStrings = taskGuide.RubyScriptsExpectFieldValuesAsStrings, Version = taskGuide.EngineVersion, TransactionalTaskExecution = taskGuide.TransactionalTaskExecution, NgDPMainDocumentType = taskGuideInstance.DefaultNgDPMainDocument };
				var alertAndLogArgs = new AlertAndLogArgs(task.ItemKey, args.SuppressAlerts);
				result.RelatedItemActionsResult = ExecuteRelatedActionsOnTaskDossier(taskGuideInstance, task.Id, null, null, !args.DisallowEditingCase, ExecuteOnActions.FormCreation, guideArgs, alertAndLogArgs);
			}
			else result.RelatedItemActionsResult = ItemActionsResult.Empty(taskGuide.TransactionalTaskExecution);

			// Task keys marked dirty by related actions are merged into the result under this
			// case.
			result.DirtyTasks.AddItemKeysForCase(caseNodeId, result.RelatedItemActionsResult.DirtyTasks.ToHashSet());
			// The execution is logged for every status, including past and status quo results.
			LogDB.WriteExecutedTask(CurrentUserInfo, caseNodeId, task.Title + TaskGuideUtility.LocalizationContext(taskGuide.TaskGuideKey));

			if (result.RelatedItemActionsResult.Errors?.Any() == true) {
				TaskGuideLogEntryWriter.WriteMany(result.RelatedItemActionsResult.Errors.SelectMany(error => error.Messages), false,
					new TaskGuideLogEntryWriterArgs(TaskGuideLogType.Execute, args.SuppressAlerts)
						.FromTaskGuideInstanceId(taskGuideInstance.Id)
						.WithTask(task.ItemKey));
			}

			return result;
		}

		public IgnoreItemResult IgnoreItem(IgnoreItemArgs args) {
			Condition.Requires(args, nameof(args)).IsNotNull();
			// This is a thin wrapper, and UnIgnoreItem differs only in passing false.
			return this.IgnoreItemHelper(args.ItemId, args.CaseNodeId, true);
		}

		public IgnoreItemResult UnIgnoreItem(UnIgnoreItemArgs args) {
			Condition.Requires(args, nameof(args)).IsNotNull();
			return this.IgnoreItemHelper(args.ItemId, args.CaseNodeId, false);
		}

		/// <summary>
		/// The case and the item are checked, the ignore flag is set or cleared and saved, and the
		/// stored flag is returned.
		/// </summary>
		private IgnoreItemResult IgnoreItemHelper(long itemId, long caseNodeId, bool ignore) {
			CheckCaseForOperation(caseNodeId);
			CheckValidTaskGuideItem(caseNodeId, itemId, out var taskGuideInstance, out var taskGuideItem);

			var itemInstance = GetItemInstance(taskGuideInstance.Id, taskGuideItem.ItemKey);
			if (ignore) itemInstance.Ignore();
			else        itemInstance.UnIgnore();
			this.TaskGuideItemInstanceHandler.CreateOrUpdate(itemInstance);

			return new IgnoreItemResult{ Ignored = itemInstance.Ignored};
		}

		public void SaveInfoFieldsData(SaveFieldsDataArgs args, FieldAccessValidatorBase fieldAccessValidator = null) {
			Condition.Requires(args, nameof(args)).IsNotNull();
			// This service passes itself along, and the validator may be null.
			TaskGuideFieldsService.SaveInfoFieldsData(args, fieldAccessValidator, this);
		}


		/// <summary>
		/// Builds a scope for the ruby scripts from published list view rows.
		/// Rows are grouped by the name of the list they appear in; each row becomes a dictionary of its fields,
		/// with a 'Counter' field taken from the row position when the row has none.
		/// </summary>
		/// <param name="namedRows">All (NAMED) rows from all lists to build scope from. Each tuple should consist of (nameOfList, row).</param>
		private Dictionary<string, object> BuildScopeFromRows(List<(string, ExtensionRow)> namedRows) {
			var scope = new Dictionary<string, object>();

			foreach (var (name, row) in namedRows) {
				// A list entry is created the first time a name appears, so rows of the same list
				// are grouped in input order even when interleaved. For example, A,r1 then B,r2
				// then A,r3 gives A holding r1 and r3 and B holding r2.
				if (!scope.ContainsKey(name)) {
					scope.Add(name, new List<Dictionary<string, object>>());
				}
				var rowDict = new Dictionary<string, object>();
				foreach (var field in row.GetFields()) {
					// The indexer lets a repeated field name overwrite the earlier value, so the
					// last one wins.
					rowDict[field.Name] = field.Value;
				}
				// A row that has its own Counter field keeps that value, which was already copied
				// above. Otherwise the row position is used, cast to long.
				if (!row.ContainsKey("Counter")) rowDict.Add("Counter", (long)row.Position);
				// The row id is stored in the dictionary so that scripts can refer back to the
				// record.
				VarCalculation.SetRecordId(rowDict, row.Id);

				(scope[name] as List<Dictionary<string, object>>).Add(rowDict);
			}
			return scope;
		}

		/// <summary>
		/// Converst the list fo ExtensionLists into the object form the script environment expects
		/// </summary>
		private Dictionary<string, object> BuildScopeFromDTO(List<ExtensionListDTO> lists) {
			var scope = new Dictionary<string, object>();

			foreach (var list in lists) {
				var rowsData = new List<Dictionary<string, object>>();

				// The explicit cast is applied to each element of Rows, and it throws
				// InvalidCastException for any element that is not an ExtensionRow.
				foreach (ExtensionRow row in list.Rows) {
					var rowDict = new Dictionary<string, object>();
					foreach (var field in row.GetFields())
						rowDict[field.Name] = field.Value;
					if (!row.ContainsKey("Counter")) rowDict.Add("Counter", (long)row.Position);
					VarCalculation.SetRecordId(rowDict, row.Id);

					rowsData.Add(rowDict);
				}
				// Unlike BuildScopeFromRows, two lists with the same name do not merge: the later
				// list replaces the earlier one's rows.
				scope[list.Name] = rowsData;
			}
			return scope;
		}
	}
}
