/*
 * Runs the task-guide step that links parties to a case, one party per row of the task's data
 * source, or one party when no data source is set. ExecuteTask rebuilds the per-row state
 * (AssignedPartiesData) from stored dynamic list data. For each row it then looks up the party
 * from field values, or takes one picked by the client. It may create the party, update it or
 * fetch it from CPR, and it records the party in a cached involved-parties list. At the end it
 * saves the row state back and writes the cached list to the case only if it changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.APM;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CPR;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.FieldData;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
	/// <summary>
	/// Persists through the TaskGuideCasePartyTaskItem relation and joins its base-type row on
	/// TaskGuidePartyBaseTaskItem_Id. All per-run state lives in instance members, so ExecuteTask
	/// must finish its load-execute-save sequence on one instance.
	/// </summary>
	[Relation("TaskGuideCasePartyTaskItem", BaseTypeRelationColumn = "TaskGuidePartyBaseTaskItem_Id")]
	public class CasePartyTask : PartyBaseTask
	{
		#region Properties

		public string PartyType { get; protected set; }
		public CasePartyRelationEnum CasePartyRelation { get; protected set; }
		public RegisterPartyMissingActionEnum RegisterPartyMissingAction { get; protected set; }
		public DetailsActionEnum DetailsAction { get; protected set; }
		public string UpdateOneButtonText { get; protected set; }
		public string UpdateOneButtonUnfiredText { get; protected set; }
		public string UpdateOneButtonFiredText { get; protected set; }
		public bool ReplaceParty { get; protected set; }

		#endregion

		#region Fields

		/// <summary>
		/// Validations shown on the list's per-row update button. The constructor builds them from
		/// the definition, and Load replaces them with those loaded under the ExecuteOneButton
		/// context.
		/// </summary>
		private List<StateValidation> UpdateOneButtonValidations { get; set; }

		/// <summary>
		/// Resolved party type, set in Load. It stays null when the type cannot be resolved, and
		/// the ?.Id comparisons below then match only parties whose DossierPartyTypeId is null.
		/// </summary>
		private EnumTypeItem PartyTypeEnum { get; set; }

		private CaseService _caseService;
		/// <summary>
		/// Created on first use and reused for the lifetime of this task object.
		/// </summary>
		private CaseService CaseService
		{
			get
			{
				if (_caseService == null)
					_caseService = new CaseService();
				return _caseService;
			}
		}

		private ExternalPartyService _externalPartyService;
		/// <summary>
		/// Created on first use. Used for creating, updating and re-reading external parties.
		/// </summary>
		private ExternalPartyService ExternalPartyService
		{
			get
			{
				if (_externalPartyService == null)
					_externalPartyService = new ExternalPartyService();
				return _externalPartyService;
			}
		}

		/// <summary>
		/// Snapshot of the case's involved parties, created fresh in each ExecuteTask call after
		/// the early return for an empty row list.
		/// </summary>
		private InvolvedPartiesCache InvolvedParties { get; set; }

		/// <summary>
		/// One entry per data-source row, or a single entry with a null ExtensionRowId when there
		/// is no data source. It is filled by LoadDynamicData and must be filled before PopulateDTO
		/// or ExecuteTask reads it.
		/// </summary>
		private List<AssignedPartyData> AssignedPartiesData { get; set; }

		#endregion

		public CasePartyTask() { }

		/// <summary>
		/// Copies the settings from the CasePartyTaskDefinition, which args.TaskDefinition must be
		/// or the cast throws. The update-button texts stay null when the definition has no List or
		/// UpdateOneButton section.
		/// </summary>
		public CasePartyTask(TaskConstructorArgs args) : base(args)
		{
			var casePartyTaskDefinition = (CasePartyTaskDefinition)args.TaskDefinition;
			PartyType = casePartyTaskDefinition.PartyType;
			CasePartyRelation = casePartyTaskDefinition.CasePartyRelation;
			RegisterPartyMissingAction = casePartyTaskDefinition.RegisterPartyMissingAction;
			DetailsAction = casePartyTaskDefinition.DetailsAction;
			UpdateOneButtonText = casePartyTaskDefinition.List?.UpdateOneButton?.Text;
			UpdateOneButtonUnfiredText = casePartyTaskDefinition.List?.UpdateOneButton?.UnfiredText;
			UpdateOneButtonFiredText = casePartyTaskDefinition.List?.UpdateOneButton?.FiredText;
			// A missing validation list becomes an empty list, so UpdateOneButtonValidations is
			// never null after construction. Each validation is then registered with this task for
			// its external references.
			UpdateOneButtonValidations = (casePartyTaskDefinition.List?.UpdateOneButton?.Validations ?? new List<ValidationBaseDefinition>())
				.Select(v => v.CreateStateValidation(StateValidationContextEnum.ExecuteOneButton)).ToList();
			UpdateOneButtonValidations.ForEach(a => a.RegisterExternals(this));
			ReplaceParty = casePartyTaskDefinition.ReplaceParty;
		}

		#region Save / Load / CreateDTO / PopulateDTO

		public override void Save(TaskGuideItem.SaveArgs args)
		{
			base.Save(args);

			// Stores the update-button validations together with the base data, tied to the data
			// source's record type. The record type is null when no DataSource is set.
			SaveStateValidations(UpdateOneButtonValidations, DataSource?.RecordType, args.StateValidators);
		}

		public override void Load(TaskLoadArgs args)
		{
			base.Load(args);

			// Resolves the party type through args, which may reuse an earlier lookup, and falls
			// back to GetPartyTypeEnum.
			PartyTypeEnum = args.GetOrLookupPartyType(PartyType, GetPartyTypeEnum);
			// Replaces any validations built by the constructor with the persisted ones, filtered
			// to the ExecuteOneButton context so other validation kinds are not mixed in.
			UpdateOneButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.ExecuteOneButton).ToList();
		}

		public override TaskDTO CreateDTO()
		{
			var dto = new CasePartyTaskDTO();
			dto.TaskTypeName = "CaseParty";
			return dto;
		}

		public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
		{
			base.PopulateDTO(item, args);

			var casePartyTaskDTO = (CasePartyTaskDTO)item;
			// Falls back to the raw configured PartyType when the type could not be resolved to an
			// enum item.
			casePartyTaskDTO.PartyTypeTitle = PartyTypeEnum?.Title ?? PartyType;

			casePartyTaskDTO.ReplacePartySupported = ReplaceParty;
			casePartyTaskDTO.CasePartyRelation = CasePartyRelation;
			casePartyTaskDTO.RegisterPartyMissingAction = RegisterPartyMissingAction;
			casePartyTaskDTO.DetailsAction = DetailsAction;
			// Either button text falls back to the shared UpdateOneButtonText when its own fired
			// or unfired text is not set.
			casePartyTaskDTO.UpdateOneButtonUnfiredText = LocalizeForPopulateDTO(UpdateOneButtonUnfiredText ?? UpdateOneButtonText, args);
			casePartyTaskDTO.UpdateOneButtonFiredText = LocalizeForPopulateDTO(UpdateOneButtonFiredText ?? UpdateOneButtonText, args);
			casePartyTaskDTO.UpdateOneButtonValidations = UpdateOneButtonValidations.Select(v => (v.CreateDTO())).ToList();

			//SAPI SO129874
			casePartyTaskDTO.AssignedParties = AssignedPartiesData.Select(p => CreateCasePartyDynamicListDataDTO(p, args.GuideInstance.CaseNodeId)).ToList();
		}

		#endregion

		/// <summary>
		/// Builds the name-to-value lookup used to read party details. It starts from the global
		/// calculation environment combined with the guide's simple data and display fields. When
		/// recordId matches a data-source row, it adds that row's fields, plus any entry for the
		/// same row found in the global list stored under DataSource.VarName. Only field values
		/// that AddScope makes visible are returned.
		/// </summary>
		private IReadOnlyDictionary<string, object> FieldRefLookup(Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, Guid? recordId)
		{
			var fieldsDataDTO = lazyVarCalculationEnvironment.Value.FieldsDataDTO;
			IReadOnlyDictionary<string, object> dataFieldsAndDisplayFields = fieldsDataDTO.GetSimpleDataFieldsAndDisplayFields();
			IReadOnlyDictionary<string, object> globalDictionary = lazyVarCalculationEnvironment.Value.GlobalCalculationEnvironment;

			var allFields = globalDictionary.AddScope(dataFieldsAndDisplayFields);

			if (recordId.HasValue)
			{
				// A recordId that matches no row leaves the lookup without row-specific fields.
				var record = DataSourceList.FirstOrDefault(r => r.Id == recordId);
				if(record != null)
				{
					IReadOnlyDictionary<string, object> recordFields = record.GetFields().ToDictionary(f => f.Name, f => f.Value);

					// Add entries from the current DataSource row, if any
					if (globalDictionary[DataSource.VarName] is IReadOnlyList<object> currentDataSource)
					{
						// Rows in the global list are matched by their "#RecordId" entry, which
						// must equal the record's Id.
						var currentRecordFields = currentDataSource.OfType<IReadOnlyDictionary<string, object>>()
							.FirstOrDefault(r => r.TryGetValue("#RecordId", out var id) && Equals(id, record.Id));
						if (currentRecordFields != null)
							recordFields = currentRecordFields.AddScope(recordFields);
					}

					allFields = allFields.AddScope(recordFields);
				}
			}

			return allFields;
		}

		/// <summary>
		/// Entry point for one call from the client. It loads the row state, picks a path from the
		/// requested action, saves the row state, and then downgrades or decorates the status. Any
		/// exception clears the party handler's cache for the case and is rethrown, so results
		/// cached during the failed run are not reused.
		/// </summary>
		public override ExecuteTaskResult ExecuteTask(ExecuteTaskArgs args, TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
		{
			ExecuteCasePartyTaskResult result = null;
			try
			{
				// Plain ExecuteTaskArgs are wrapped, so callers without case-party arguments take
				// the default branch and run all rows.
				var casePartyTaskArgs = args as ExecuteCasePartyTaskArgs ?? new ExecuteCasePartyTaskArgs(args);
				var taskGuide = new TaskGuideHandler().Get(taskGuideInstance.TaskGuideId, false);
				var taskManagementService = new TaskManagementService();

				var taskDynamicListData = new TaskDynamicListDataHandler().LoadDynamicListData<CasePartyDynamicListData>(taskGuideInstance.Id, ItemKey);
				// Must run before AssignedPartiesData is read below, because it rebuilds that list
				// from the data source and the stored list data.
				LoadDynamicData(new LoadDynamicDataArgs(taskGuideInstance, infoFields, lazyVarCalculationEnvironment, null, taskDynamicListData));
				// With no rows there is nothing to resolve. This returns Ok with an empty party
				// list, skips saving and flushing, and reports TransactionalTaskExecution as true.
				if (!AssignedPartiesData.Any())
					return new ExecuteCasePartyTaskResult { Status = ExecuteTaskResult.StatusType.Ok, AssignedParties = new List<CasePartyDynamicListDataDTO>(), TaskGuideInstanceId = taskGuideInstance.Id, ItemKey = ItemKey, TransactionalTaskExecution = true };

				InvolvedParties = new InvolvedPartiesCache(args.CaseNodeId, CaseService);
				// Plain DocId and party-type pairs used to check quickly whether a party is
				// already on the case. The list stays in step with the cache as parties are added
				// or removed.
				var involvedPartiesData = InvolvedParties.Parties?.Select(p => new PartyData { DocId = p.DocId, DossierPartyTypeId = p.DossierPartyTypeId }).ToList() ?? new List<PartyData>();

				if (casePartyTaskArgs.Action == ExecuteCasePartyActions.ContinueWithSelectedParty)
				{
					result = HandleSelectedPartyFromClient(casePartyTaskArgs, taskGuideInstance, lazyVarCalculationEnvironment, involvedPartiesData, taskGuide.TransactionalTaskExecution);
				}
				else if (casePartyTaskArgs.Action == ExecuteCasePartyActions.CancelSelectingParties)
				{
					result = new ExecuteCasePartyTaskResult { Status = ExecuteTaskResult.StatusType.Cancel, TaskGuideInstanceId = taskGuideInstance.Id, ItemKey = ItemKey, TransactionalTaskExecution = taskGuide.TransactionalTaskExecution };
				}
				else if (casePartyTaskArgs.Action == ExecuteCasePartyActions.ExecuteOne)
				{
					//SAPI SO129874
					var assignedPartyData = AssignedPartiesData.FirstOrDefault(ap => ap.ExtensionRowId == casePartyTaskArgs.RecordGuid);
					if (assignedPartyData != null)
					{
						// A single-row run passes null as the party id from the client, so the
						// party is resolved from the row's fields. An Ok outcome is reported as
						// Cancel, so a one-row action never reports the whole task as Ok.
						result = ExecuteTaskForOneParty(null, taskGuideInstance, assignedPartyData, lazyVarCalculationEnvironment, casePartyTaskArgs.RecordGuid, involvedPartiesData, taskGuide.TransactionalTaskExecution);
						if (result.Status == ExecuteTaskResult.StatusType.Ok)
							result.Status = ExecuteTaskResult.StatusType.Cancel;
					}
				}
				else
				{
					// When ContinueAfter is set, rows are skipped up to and including the matching
					// row. For example, with rows A, B, C and ContinueAfter = B, only C runs. If
					// no row matches, every row is skipped and result stays null.
					var skipUntilRecordId = casePartyTaskArgs.ContinueAfter.HasValue;
					var executeWarnings = new List<string>();
					// For each row, ExecuteTaskForOneParty (SAPI SO129874)
					foreach (var assignedPartyData in AssignedPartiesData)
					{
						if (skipUntilRecordId)
						{
							if (assignedPartyData.ExtensionRowId == casePartyTaskArgs.ContinueAfter)
								skipUntilRecordId = false;
						}
						else
						{
							result = ExecuteTaskForOneParty(null, taskGuideInstance, assignedPartyData, lazyVarCalculationEnvironment, assignedPartyData.ExtensionRowId, involvedPartiesData, taskGuide.TransactionalTaskExecution);
							if (result.ExecuteWarnings != null && result.ExecuteWarnings.Count > 0)
								executeWarnings.AddRange(result.ExecuteWarnings);
							// Stops at the first row that needs input from the user. Later rows
							// are left for a later call, which can use ContinueAfter to resume.
							if (result.Status == ExecuteTaskResult.StatusType.RequireMoreInfo)
							{
								break;
							}
						}
					}
					if(result != null)
					{
						// Warnings collected from every row processed in this call replace the
						// last row's own list.
						result.ExecuteWarnings = executeWarnings;
						// True only when the row that needs more information is the last row of
						// the list.
						result.IsLastParty = result.RequireMoreInfoForRecordGuid.HasValue && result.RequireMoreInfoForRecordGuid == AssignedPartiesData.Last().ExtensionRowId;
					}
				}

				// Runs for every branch except the early return, so row assignments and error
				// messages persist even when a row needs more information.
				SaveDynamicData(taskGuideInstance);
				if (result == null)
					result = new ExecuteCasePartyTaskResult { Status = ExecuteTaskResult.StatusType.Ok, TaskGuideInstanceId = taskGuideInstance.Id, ItemKey = ItemKey, TransactionalTaskExecution = taskGuide.TransactionalTaskExecution };

				// Writes the involved parties to the case only if the cache changed, and returns
				// the current list.
				result.CaseInvolvedPartiesDTO = InvolvedParties.Flush();

				// Even after an Ok run, any row still without a party or with an error message
				// turns the outcome into Cancel.
				if (result.Status == ExecuteTaskResult.StatusType.Ok && AssignedPartiesData.Any(apd => !apd.CasePartyDocId.HasValue || apd.ErrorMessage != null))
					result.Status = ExecuteTaskResult.StatusType.Cancel;

				if (result.Status != ExecuteTaskResult.StatusType.RequireMoreInfo)
				{
					// Row details and filtered party info are attached only when the client is not
					// being asked for more information.
					result.AssignedParties = AssignedPartiesData.Select(p => CreateCasePartyDynamicListDataDTO(p, taskGuideInstance.CaseNodeId)).ToList();
					result.PartyInfo = new PartyInfoService().GetFilteredPartyInfoForCase(taskGuide.FieldReferences.NodePartyTypes, taskGuide.FieldReferences.PartyProperties, taskGuide.FieldReferences.PartyTypes, args.CaseNodeId, taskGuide.FieldReferences.IncludeAllParties);
				}
			}
			catch
			{
				// If something goes wrong, any updates to cache is sorted
				EsdhPartyHandler.ClearCache(args.CaseNodeId);
				throw;
			}

			result.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, ItemKey);
			return result;
		}

		/// <summary>
		/// Applies a party picked by the client to the row named by RecordGuid. A RecordGuid with
		/// no matching row is ignored, and so is a row with no AssignedPartyData entry; both are
		/// logged and return null, which ExecuteTask turns into Ok. A null RecordGuid matches the
		/// single row used when there is no data source.
		/// </summary>
		private ExecuteCasePartyTaskResult HandleSelectedPartyFromClient(ExecuteCasePartyTaskArgs casePartyTaskArgs, TaskGuideInstance taskGuideInstance, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, List<PartyData> involvedPartiesData, bool transactionalTaskExecution)
		{
			ExecuteCasePartyTaskResult result = null;
			var caseNodeId = taskGuideInstance.CaseNodeId;
			var recordToResolveId = casePartyTaskArgs.RecordGuid;
			var skip = false;
			// SAPI SO129874 find record via casePartyTaskArgs.RecordGuid

			var partyDataRow = recordToResolveId == null ? null : DataSourceList.FirstOrDefault(r => r.Id == recordToResolveId);
			if (partyDataRow == null && recordToResolveId != null)
			{
				Logger.Debug($"Execute CasePartyTask (ItemKey='{ItemKey}'), cannot select party (DocId='{casePartyTaskArgs.PartyDocId}') received from client because the matching record (ExtensionRowId='{casePartyTaskArgs.RecordGuid}') does not exist. The party is ignored and we continue selecting parties for the list specified by DataSource.");
				skip = true;
			}

			var assignedPartyData = AssignedPartiesData.FirstOrDefault(ap => ap.ExtensionRowId == casePartyTaskArgs.RecordGuid);
			if (assignedPartyData == null)
				skip = true;

			if (skip)
			{
				Logger.Debug($"Execute CasePartyTask (ItemKey='{ItemKey}'), cannot select party (DocId='{casePartyTaskArgs.PartyDocId}') received from client because it cannot be matched with a record (ExtensionRowId='{casePartyTaskArgs.RecordGuid}'). The party is ignored and we continue selecting parties for the list specified by DataSource.");
			}
			else
			{
				// PartyDocId must have a value on this path, or .Value throws.
				result = ExecuteTaskForOneParty(casePartyTaskArgs.PartyDocId.Value, taskGuideInstance, assignedPartyData, lazyVarCalculationEnvironment, casePartyTaskArgs.RecordGuid, involvedPartiesData, transactionalTaskExecution);
				if (result.Status == ExecuteTaskResult.StatusType.Ok)
					result.Status = ExecuteTaskResult.StatusType.Cancel;
			}
			return result;
		}

		/// <summary>
		/// Resolves and assigns a party for one row. When partyDocIdFromClient is set, it is handed
		/// to ResolvePartyReference. A null return from ResolvePartyReference is handled according
		/// to RegisterPartyMissingAction. Any path that cannot produce a party records the error on
		/// the row and returns RequireMoreInfo for recordId. On success, the party's extra fields
		/// are saved and the row is pointed at the party's DocId.
		/// </summary>
		private ExecuteCasePartyTaskResult ExecuteTaskForOneParty(int? partyDocIdFromClient, TaskGuideInstance taskGuideInstance, AssignedPartyData assignedPartyData, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, Guid? recordId, List<PartyData> involvedPartiesData, bool transactionalTaskExecution)
		{
			long caseNodeId = taskGuideInstance.CaseNodeId;

			if (assignedPartyData.CasePartyDocId != null)
			{
				// The row already holds a party that is on the case with this party type.
				if (involvedPartiesData.Any(p => p.DossierPartyTypeId == PartyTypeEnum?.Id && p.DocId == assignedPartyData.CasePartyDocId))
				{
					if (ReplaceParty)
					{
						// SAPI SO129874 NOTE - This function is old and has been modified to remove the selected party from the list
						// because this function cannot be called with the same (caseNumber/dossierPartyType/documentPartyId) twice (it will say there are already a party). 
						InvolvedParties.Remove(assignedPartyData.CasePartyDocId, PartyTypeEnum?.Id);
						involvedPartiesData.RemoveAll(pd => pd.DocId == assignedPartyData.CasePartyDocId && pd.DossierPartyTypeId == PartyTypeEnum?.Id);
						assignedPartyData.Clear();
					}
					else
					{
						// Without ReplaceParty, an existing assignment is kept as it is and only
						// the row's error is cleared.
						assignedPartyData.SetErrorMessageWithConstraints(null);
						return new ExecuteCasePartyTaskResult { Status = ExecuteTaskResult.StatusType.Ok, TaskGuideInstanceId = taskGuideInstance.Id, ItemKey = ItemKey, TransactionalTaskExecution = transactionalTaskExecution };
					}
				}
			}

			IReadOnlyDictionary<string, object> fields = FieldRefLookup(lazyVarCalculationEnvironment, recordId);

			PartyBaseTask.SearchStatusEnum searchStatus;
			var party = ResolvePartyReference(partyDocIdFromClient, fields, out searchStatus);
			if (party == null)
			{
				string errorMsg;
				// RaiseError never creates a party. It asks for more information, with a message
				// chosen by whether the search found nothing or several matches.
				if (RegisterPartyMissingAction == RegisterPartyMissingActionEnum.RaiseError)
				{
					errorMsg = searchStatus == PartyBaseTask.SearchStatusEnum.NotFound ? "No party with the given details is found." :
								searchStatus == PartyBaseTask.SearchStatusEnum.Ambiguous ? "The party cannot be determined uniquely from the party details." : null;
					Logger.DebugFormat("Execute CasePartyTask (ItemKey='{0}'), cannot resolve party, reason: '{1}'", ItemKey, errorMsg ?? "<missing>");
					assignedPartyData.SetErrorMessageWithConstraints(errorMsg);
					return new ExecuteCasePartyTaskResult
					{
						Status = ExecuteTaskResult.StatusType.RequireMoreInfo,
						AdditionalInfo = errorMsg,
						RequireMoreInfoForRecordGuid = recordId,
						TaskGuideInstanceId = taskGuideInstance.Id,
						ItemKey = ItemKey,
						TransactionalTaskExecution = transactionalTaskExecution
					};
				}
				else if ((RegisterPartyMissingAction == RegisterPartyMissingActionEnum.RegisterMissingParty && searchStatus == PartyBaseTask.SearchStatusEnum.NotFound) ||
						 RegisterPartyMissingAction == RegisterPartyMissingActionEnum.RegisterMissingPartyAndFetchNewestData ||
						 (RegisterPartyMissingAction == RegisterPartyMissingActionEnum.RegisterMissingPartyAndGetCpr && searchStatus == PartyBaseTask.SearchStatusEnum.NotFound))
				{
					errorMsg = null;
					// With GetFromCPR, the new party's details are fetched from CPR by the field's
					// CPR/CVR value instead of being built from the other fields.
					bool readFromCpr = DetailsAction == DetailsActionEnum.GetFromCPR;
					party = CreatePartyInRegistry(fields, readFromCpr, ref errorMsg, caseNodeId);

					if (party == null)
					{
						Logger.DebugFormat("Execute CasePartyTask (ItemKey='{0}'), cannot create party in registry, reason: '{1}'", ItemKey, errorMsg ?? "<missing>");
						assignedPartyData.SetErrorMessageWithConstraints(errorMsg);
						return new ExecuteCasePartyTaskResult
						{
							Status = ExecuteTaskResult.StatusType.RequireMoreInfo,
							AdditionalInfo = errorMsg,
							RequireMoreInfoForRecordGuid = recordId,
							TaskGuideInstanceId = taskGuideInstance.Id,
							ItemKey = ItemKey,
							TransactionalTaskExecution = transactionalTaskExecution
						};
					}
				}
				else if ((RegisterPartyMissingAction == RegisterPartyMissingActionEnum.RegisterMissingParty && searchStatus == PartyBaseTask.SearchStatusEnum.Ambiguous) ||
						 (RegisterPartyMissingAction == RegisterPartyMissingActionEnum.RegisterMissingPartyAndGetCpr && searchStatus == PartyBaseTask.SearchStatusEnum.Ambiguous))
				{
					// An ambiguous match under the two plain register actions is reported, not
					// resolved by creating a duplicate party.
					errorMsg = "The party cannot be determined uniquely from the party details.";
					Logger.DebugFormat("Execute CasePartyTask (ItemKey='{0}'), cannot resolve party, reason: '{1}'", ItemKey, errorMsg ?? "");
					assignedPartyData.SetErrorMessageWithConstraints(errorMsg);
					return new ExecuteCasePartyTaskResult
					{
						Status = ExecuteTaskResult.StatusType.RequireMoreInfo,
						AdditionalInfo = errorMsg,
						RequireMoreInfoForRecordGuid = recordId,
						TaskGuideInstanceId = taskGuideInstance.Id,
						ItemKey = ItemKey,
						TransactionalTaskExecution = transactionalTaskExecution
					};
				}
			}
			else
			{
				// For a found party, GetFromCPR refreshes its details from CPR using the party's
				// stored CVRCPR and DocId. The location taken from the fields is passed as the
				// parent organization.
				if (DetailsAction == DetailsActionEnum.GetFromCPR)
				{
					string errorMsg = null;
					var warnings = new List<string>();
					var parentOrgId = GetPartyLocationId(fields, warnings);
					party = GetCPRParty(party.CVRCPR, party.DocId, parentOrgId, ref errorMsg, caseNodeId);
					if (party == null)
					{
						// Location warnings are used as the message only when the CPR lookup gave
						// no error of its own.
						if (warnings.Count > 0 && string.IsNullOrEmpty(errorMsg)) errorMsg = string.Join("\n", warnings);
						assignedPartyData.ErrorMessage = errorMsg;
						Logger.DebugFormat("Execute CasePartyTask (ItemKey='{0}'), cannot get party details from CPR, reason: '{1}'", ItemKey, errorMsg ?? "<missing>");
						return new ExecuteCasePartyTaskResult
						{
							Status = ExecuteTaskResult.StatusType.RequireMoreInfo,
							AdditionalInfo = errorMsg,
							RequireMoreInfoForRecordGuid = recordId,
							TaskGuideInstanceId = taskGuideInstance.Id,
							ItemKey = ItemKey,
							TransactionalTaskExecution = transactionalTaskExecution
						};
					}
				}
				else if (DetailsAction == DetailsActionEnum.GetFromCPR)
				{
					party = UpdatePartyInRegistry(party, fields);
				}
			}

			if (party == null)
			{
				Logger.DebugFormat("Execute CasePartyTask (ItemKey='{0}'), unexpected error", ItemKey);
				throw new InvalidOperationException("party should not be null");
			}

			// Save external fields
			var fieldDataHandler = new FieldDataHandler();
			// Extra fields are stored against a correlation id built from the party's DocId, which
			// must have a value here.
			var corrPartyId = EsdhParty.CreateCorrelationId(party.DocId.Value);
			fieldDataHandler.Save(GetExtraFields().Select(field => new FieldData.FieldData(corrPartyId, field.PartyField, FieldRefUtility.GetMergedValue(field.Value, fields))));

			// Update party data row to point at DocID
			assignedPartyData.CasePartyDocId = party.DocId;
			// A successful assignment clears any earlier error on the row.
			assignedPartyData.SetErrorMessageWithConstraints(null);

			// Update party list with selected party
			involvedPartiesData.Add(new PartyData
			{
				DocId = party.DocId,
				DossierPartyTypeId = party.DossierPartyTypeId = PartyTypeEnum?.Id
			});
			party.DossierPartyTypeId = PartyTypeEnum?.Id;
			// The party is added to the case's involved list only for the InvolvedParty relation.
			// The row assignment and the local pair list are updated for any relation.
			if (CasePartyRelation == CasePartyRelationEnum.InvolvedParty)
				InvolvedParties.Add(party);

			return new ExecuteCasePartyTaskResult { Status = ExecuteTaskResult.StatusType.Ok, TaskGuideInstanceId = taskGuideInstance.Id, ItemKey = ItemKey, TransactionalTaskExecution = transactionalTaskExecution };
 		}

		/// <summary>
		/// Turns an ArgumentException from the lookup into a ValidationException carrying errorMsg.
		/// Other exceptions pass through unchanged.
		/// </summary>
		private EnumTypeItem GetSafeFunResult(Func<string, EnumTypeItem> func, string arg, string errorMsg)
		{
			try
			{
				return func(arg);
			}
			catch (System.ArgumentException)
			{
				throw new PrivaVia.ErrorHandling.ValidationException(errorMsg);
			}
		}

		/// <summary>
		/// Looks up the party type in this order: active type by external id, any type by external
		/// id, active type by name, any type by name. The first active match is returned. An
		/// inactive match, several matches by name, or no match each raise a ValidationException.
		/// That exception is caught below, so the message is lost and the method returns null.
		/// </summary>
		private EnumTypeItem GetPartyTypeEnum(string partyType)
		{
			var dossierPartyTypeHandler = new F2.DossierPartyTypeHandler();
			if (partyType == null)
				return null;

			EnumTypeItem result = null;
			try
			{
				result = dossierPartyTypeHandler.GetActivePartyTypeByExternalId(partyType);
				if (result != null)
				{
					return result;
				}

				result = dossierPartyTypeHandler.GetPartyTypeByExternalId(partyType);
				if (result != null)
				{
					throw new PrivaVia.ErrorHandling.ValidationException(_("Cannot create party with party type '{0}'. The party type is not active.", partyType));
				}

				// Several active types with this name make the lookup throw ArgumentException,
				// which is reported here as the multiple-types error.
				result = GetSafeFunResult(dossierPartyTypeHandler.GetActivePartyType, partyType, _("Cannot create party with party type '{0}'. Multiple party types of that name exist.", partyType));
				if (result != null)
				{
					return result;
				}

				result = dossierPartyTypeHandler.GetPartyType(partyType);
				if (result != null)
				{
					throw new PrivaVia.ErrorHandling.ValidationException(_("Cannot create party with party type '{0}'. The party type is not active.", partyType));
				}

				throw new PrivaVia.ErrorHandling.ValidationException(_("Cannot create party with party type '{0}'. The party type is not defined.", partyType));
			}
			catch (PrivaVia.ErrorHandling.ValidationException)
			{
				return null;
			}
		}

		/// <summary>
		/// Fetches the party's current details from CPR and returns the party only when the service
		/// reports no error and the party has a DocId. Otherwise it returns null and sets errorMsg.
		/// The reason can be a blank value, a value that fails ValidateCPR, a service exception, or
		/// the service's own error message. A null DTO with no other error leaves errorMsg
		/// unchanged.
		/// </summary>
		private EsdhParty GetCPRParty(string cvrCpr, int? docId, int? parentOrganizationId, ref string errorMsg, long caseNodeId)
		{
			IF2OrganizationCPRService orgCPRService = PrivaVia.Castle.ObjectContainer.Instance.Resolve<IF2OrganizationCPRService>();
			GetDataFromCPRDTO cprDataDTO = null;
			// A null, empty or blank value after trimming is reported as having no assigned CPR.
			var cpr = cvrCpr?.Trim();
			if (string.IsNullOrWhiteSpace(cpr))
			{
				errorMsg = _("The party with the given details cannot be updated from CPR because the party has no assigned CPR.");
			}
			else if (!PrivaVia.CPR.CPRUtility.ValidateCPR(cpr))
			{
				errorMsg = _("Invalid CPR/CVR: {0}", cpr);
			}
			else
			{
				try
				{
					// The CPR call is wrapped in an APM span tagged with the case, title and item
					// key, so its duration can be traced.
					using (APMGlobal.ExecuteInAPMSpan("CasePartyTask: Get from CPR", "taskmanagement", ("CaseNodeId", caseNodeId.ToString()), ("Title", this.Title), ("ItemKey", this.ItemKey)))
					{ 
						cprDataDTO = orgCPRService.GetDataFromCPR(new GetDataFromCPRArgs()
						{
							CPR = cpr,
							DocId = docId,
							ParentOrganizationId = parentOrganizationId,
							ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active
						});
					 }
				}
				catch (Exception ex)
				{
					// The exception is logged in full, and the user sees only a generic message.
					Logger.Error(ex.Message ?? "Error", ex);
					errorMsg = _("An error occured while updating name and address data from CPR.");
					cprDataDTO = null;
				}
			}

			if (cprDataDTO != null)
			{
				if (string.IsNullOrWhiteSpace(cprDataDTO.ErrorMessage))
				{
					if (cprDataDTO.Party != null && cprDataDTO.Party.DocId.HasValue)
						return cprDataDTO.Party;
				}
				else
					errorMsg = cprDataDTO.ErrorMessage;
			}

			return null;
		}

		/// <summary>
		/// Writes the field values onto the existing party, with empty strings sent as null. It
		/// then re-reads the party by DocId, so the caller gets the stored state rather than its
		/// own input. party.DocId must have a value for the int casts.
		/// </summary>
		private EsdhParty UpdatePartyInRegistry(EsdhParty party, IReadOnlyDictionary<string, object> fields)
		{
			Func<string, string> emptyToNull = s => string.IsNullOrEmpty(s) ? null : s;
			var args = new UpdateExternalPartyArgs()
			{
				DocId = (int)party.DocId,
				CVRCPR = emptyToNull(FieldRefUtility.GetMergedValue(CPRCVRFieldName, fields)),
				EMail = emptyToNull(FieldRefUtility.GetMergedValue(EmailFieldName, fields)),
				Name = emptyToNull(FieldRefUtility.GetMergedValue(NameFieldName, fields)),
				Address1 = emptyToNull(FieldRefUtility.GetMergedValue(Address1FieldName, fields)),
				Address2 = emptyToNull(FieldRefUtility.GetMergedValue(Address2FieldName, fields)),
				PostalCode = emptyToNull(FieldRefUtility.GetMergedValue(PostalCodeFieldName, fields)),
				City = emptyToNull(FieldRefUtility.GetMergedValue(CityFieldName, fields)),
				CountryCode = emptyToNull(FieldRefUtility.GetMergedValue(CountryCodeFieldName, fields)),
				MobilePhone = emptyToNull(FieldRefUtility.GetMergedValue(MobilePhoneFieldName, fields)),
				Phone = emptyToNull(FieldRefUtility.GetMergedValue(PhoneFieldName, fields)),
				LocalNumber = emptyToNull(FieldRefUtility.GetMergedValue(LocalNumberFieldName, fields)),
				Telefax = emptyToNull(FieldRefUtility.GetMergedValue(TelefaxFieldName, fields))
			};

			ExternalPartyService.UpdateExternalParty(args);

			EsdhParty updatedParty = ExternalPartyService.GetExistingExternalParty((int)party.DocId);
			return updatedParty;
		}

		/// <summary>
		/// Creates the party either from CPR, using the CPR/CVR field, or as an external party
		/// built from the mapped fields, with empty strings sent as null. Both ways use the
		/// location resolved from the fields as the parent. errorMsg is reset to an empty string
		/// first, and location warnings fill it only if nothing else set a message.
		/// </summary>
		private EsdhParty CreatePartyInRegistry(IReadOnlyDictionary<string, object> fields, bool readFromCPR, ref string errorMsg, long caseNodeId)
		{
			errorMsg = "";
			EsdhParty party;
			var warnings = new List<string>();
			int? partyLocationId = GetPartyLocationId(fields, warnings);
			if (readFromCPR)
			{
				string cpr = FieldRefUtility.GetMergedValue(CPRCVRFieldName, fields);
				party = GetCPRParty(cpr, null, partyLocationId, ref errorMsg, caseNodeId);
			}
			else
			{
				Func<string, string> emptyToNull = s => string.IsNullOrEmpty(s) ? null : s;
				var args = new NewExternalPartyArgs()
				{
					CVRCPR = emptyToNull(FieldRefUtility.GetMergedValue(CPRCVRFieldName, fields)),
					EMail = emptyToNull(FieldRefUtility.GetMergedValue(EmailFieldName, fields)),
					Name = emptyToNull(FieldRefUtility.GetMergedValue(NameFieldName, fields)),
					Address1 = emptyToNull(FieldRefUtility.GetMergedValue(Address1FieldName, fields)),
					Address2 = emptyToNull(FieldRefUtility.GetMergedValue(Address2FieldName, fields)),
					PostalCode = emptyToNull(FieldRefUtility.GetMergedValue(PostalCodeFieldName, fields)),
					City = emptyToNull(FieldRefUtility.GetMergedValue(CityFieldName, fields)),
					CountryCode = emptyToNull(FieldRefUtility.GetMergedValue(CountryCodeFieldName, fields)),
					MobilePhone = emptyToNull(FieldRefUtility.GetMergedValue(MobilePhoneFieldName, fields)),
					Phone = emptyToNull(FieldRefUtility.GetMergedValue(PhoneFieldName, fields)),
					LocalNumber = emptyToNull(FieldRefUtility.GetMergedValue(LocalNumberFieldName, fields)),
					Telefax = emptyToNull(FieldRefUtility.GetMergedValue(TelefaxFieldName, fields)),
					ParentOrganizationId = partyLocationId
				};

				party = ExternalPartyService.CreateExternalParty(args);				
			}

			if (warnings.Count > 0 && string.IsNullOrEmpty(errorMsg)) errorMsg = string.Join("\n", warnings);
			return party;
		}

		/// <summary>
		/// Resolves the party named by the created-party location field reference, if one is
		/// configured. It returns that party's DocId only when the result is an EsdhPartyWithId,
		/// and null otherwise. Resolution problems are added to warnings.
		/// </summary>
		private int? GetPartyLocationId(IReadOnlyDictionary<string, object> fields, List<string> warnings)
		{
			// Get the location (if any)
			Func<string, string> emptyToNull = s => string.IsNullOrEmpty(s) ? null : s;
			var parentParty = ConvertPartyNumbersToEsdhParty(fields, warnings, emptyToNull(CreatedPartyLocationPartyNoFieldRefEncoding), null, true, _("Could not resolve location for created party"));
			return (parentParty as EsdhPartyWithId)?.DocId;
		}

		/// <summary>
		/// Reads the case's involved parties from the service on every call, not from the cache. It
		/// returns the entry that has this DocId and the resolved party type, or null.
		/// </summary>
		private EsdhParty GetAssignedParty(int? casePartyDocId, long caseNodeId)
		{
			if (casePartyDocId != null)
				return CaseService.GetCaseInvolvedParties(caseNodeId).Parties.FirstOrDefault(p => p.DocId == casePartyDocId && p.DossierPartyTypeId == PartyTypeEnum?.Id);

			return null;
		}

		/// <summary>
		/// Lightweight copy of a party's DocId and type, used for membership checks during one
		/// execution.
		/// </summary>
		protected struct PartyData
		{
			public int? DocId { get; set; }
			public int? DossierPartyTypeId { get; set; }
		}

		/// <summary>
		/// Working state for one row: which data-source row it is, which party it points at, and
		/// any error to show.
		/// </summary>
		protected class AssignedPartyData
		{
			public Guid? ExtensionRowId { get; set; }
			public int? CasePartyDocId { get; set; }
			public string ErrorMessage { get; set; }

			/// <summary>
			/// Setting a non-empty message also drops the party assignment, so a row never shows
			/// both an error and a party. A null or empty message leaves CasePartyDocId as it is.
			/// </summary>
			public void SetErrorMessageWithConstraints(string errorMessage)
			{
				ErrorMessage = errorMessage;
				if (!string.IsNullOrEmpty(errorMessage))
					CasePartyDocId = null;
			}

			public void Clear()
			{
				ErrorMessage = null;
				CasePartyDocId = null;
			}
		}

		/// <summary>
		/// Loads the case's involved parties once and applies adds and removes in memory. It writes
		/// back only on Flush, and only when something changed.
		/// </summary>
		protected class InvolvedPartiesCache
		{
			private bool IsDirty;

			public List<EsdhParty> Parties { get => CaseInvolvedPartiesDTO.Parties; }
			private long CaseNodeId { get; }
			private CaseInvolvedPartiesDTO CaseInvolvedPartiesDTO { get; set; }
			private CaseService CaseService { get; }

			public InvolvedPartiesCache(long caseNodeId, CaseService caseService)
			{
				CaseNodeId = caseNodeId;
				CaseService = caseService;
				CaseInvolvedPartiesDTO = CaseService.GetCaseInvolvedParties(caseNodeId);
				IsDirty = false;
			}
			/// <summary>
			/// Adds the party only if no entry with the same DocId and party type exists. Nothing
			/// happens when the loaded list is null.
			/// </summary>
			public void Add(EsdhParty party)
			{
				if(Parties != null)
				{
					if (Parties.All(p => p.DocId != party.DocId || p.DossierPartyTypeId != party.DossierPartyTypeId))
					{
						Parties.Add(party);
						IsDirty = true;
					}
				}
			}

			/// <summary>
			/// Builds a new list without the matching DocId and type and marks the cache dirty,
			/// even when nothing matched.
			/// </summary>
			public void Remove(int? docId, int? partyTypeId) 
			{ 
				if(Parties != null)
				{
					var filteredList = Parties.Where(p => p.DocId != docId || p.DossierPartyTypeId != partyTypeId).ToList();
					CaseInvolvedPartiesDTO.Parties = filteredList;
					IsDirty = true;
				}
			}
			/// <summary>
			/// Saves the list together with the LastUpdated value read at load, then reloads so the
			/// returned DTO reflects what the service stored.
			/// </summary>
			public CaseInvolvedPartiesDTO Flush()
			{ 
				if (IsDirty)
				{
					CaseService.SetCaseInvolvedParties(CaseNodeId, Parties, CaseInvolvedPartiesDTO.LastUpdated);
					CaseInvolvedPartiesDTO = CaseService.GetCaseInvolvedParties(CaseNodeId);
					IsDirty = false;
				}
				return CaseInvolvedPartiesDTO;
			}
		}

		#region TaskDynamicListData

		/// <summary>
		/// Rebuilds AssignedPartiesData from the data-source rows. Each row takes its party DocId
		/// and error from stored list data with the same Guid, if any. Without a data source there
		/// is a single row keyed by Guid.Empty, and it gets a null ExtensionRowId.
		/// </summary>
		protected override void LoadDynamicData(LoadDynamicDataArgs args)
		{
			base.LoadDynamicData(args);
			LoadDynamicListData<CasePartyDynamicListData>(args);

			var apdGuids = HasDataSource ? DataSourceList.Select(record => record.Id) : new[] { Guid.Empty };

			AssignedPartiesData = apdGuids.Select(guid => new AssignedPartyData
			{
				ExtensionRowId = guid == Guid.Empty ? null : (Guid?)guid,
				CasePartyDocId = TaskDynamicListData.ContainsKey(guid) ? (TaskDynamicListData[guid] as CasePartyDynamicListData)?.CasePartyDocId : null,
				ErrorMessage = TaskDynamicListData.ContainsKey(guid) ? TaskDynamicListData[guid].ErrorMessage : null
			}).ToList();
		}

		/// <summary>
		/// Writes each row's state back, with Guid.Empty as the key for the row without a data
		/// source. A row seen for the first time is inserted and then re-read into
		/// TaskDynamicListData, so a later save in the same run updates it instead of inserting
		/// again.
		/// </summary>
		protected override void SaveDynamicData(TaskGuideInstance taskGuideInstance)
		{
			base.SaveDynamicData(taskGuideInstance);

			foreach (var apd in AssignedPartiesData)
			{
				var partyGuid = apd.ExtensionRowId;
				TaskDynamicListData innerTaskDynamicListData = null;
				TaskDynamicListData.TryGetValue(partyGuid ?? Guid.Empty, out innerTaskDynamicListData);
				var taskDynamicListData = innerTaskDynamicListData as CasePartyDynamicListData;
				if (taskDynamicListData == null)
				{
					taskDynamicListData = new CasePartyDynamicListData(taskGuideInstance.Id, ItemKey, partyGuid, apd.ErrorMessage, apd.CasePartyDocId);
					var rowId = TaskDynamicListDataHandler.Save(taskDynamicListData);
					TaskDynamicListData[partyGuid ?? Guid.Empty] = TaskDynamicListDataHandler.Get(rowId, null, typeof(CasePartyDynamicListData));
				}
				else
				{
					taskDynamicListData.CasePartyDocId = apd.CasePartyDocId;
					taskDynamicListData.ErrorMessage = apd.ErrorMessage;
					TaskDynamicListDataHandler.Update(taskDynamicListData);
				}
			}
		}

		#endregion

		#region SAPI Helpers

		/// <summary>
		/// Builds the client view of one row, with the assigned party looked up on the case.
		/// Returns null for a null row.
		/// </summary>
		private CasePartyDynamicListDataDTO CreateCasePartyDynamicListDataDTO(AssignedPartyData apd, long caseNodeId)
		{
			if (apd == null)
				return null;


			var result = new CasePartyDynamicListDataDTO();
			result.ExtensionRow_Id = apd.ExtensionRowId;
			result.Party = GetAssignedParty(apd.CasePartyDocId, caseNodeId);
			result.ErrorMessage = apd.ErrorMessage;
			return result;
		}
		#endregion
	}
}
