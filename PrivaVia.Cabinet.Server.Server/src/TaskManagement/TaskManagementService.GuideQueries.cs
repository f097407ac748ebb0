/*
 * Read-only queries for the task guide attached to a case: involved parties, web-push action state
 * and log entries, variables and variants, state validators, layout actions, layout XAML,
 * info-field data, setup and search titles. Many public entry points first check read access to
 * the case node, resolve the task guide instance from that node, load the task guide it points to,
 * and map handler results into DTOs. The private builders take an already loaded TaskGuide and
 * return arrays for a larger DTO. Pending asynchronous web-push actions are looked up per task
 * guide instance and flagged on each action DTO by id.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using PrivaVia.Cabinet.Server.Server.Instance;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using PrivaVia;
    using PrivaVia.Linq;
    using PrivaVia.Database.Generic;
    using PrivaVia.F2.UIRules;
    using PrivaVia.F2.UIRules.Utility;
    using PrivaVia.F2.UIRules.Utility.Types;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.Cases;
    using PrivaVia.Product.F2.Common.Extensions;
    using PrivaVia.Product.F2.Common.TaskManagement;
    using PrivaVia.Product.F2.Common.TaskManagement.Fields;
    using PrivaVia.StringUtility;
    using PrivaVia.Utility;
    using PrivaVia.Cabinet.Server.Server.Case;
    using PrivaVia.Cabinet.Server.Server.Extensions;
    using PrivaVia.Cabinet.Server.Server.F2;
    using PrivaVia.Cabinet.Server.Server.Party;
    using PrivaVia.DBAppSettings;
    using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
    using PrivaVia.Cabinet.Server.Server.Variants;
    using CuttingEdge.Conditions;

    public partial class TaskManagementService
    {
        /// <summary>
        /// Callers that have already checked access can pass skipCaseAccessCheck. If the case
        /// service returns null or has no party list, Parties and PartiesLastUpdated keep their
        /// defaults, but PartyTypes is still filled when the handler returns a list.
        /// </summary>
        public InvolvedPartiesDTO GetInvolvedCaseParties(long caseNodeId, bool skipCaseAccessCheck = false)
        {
            if (!skipCaseAccessCheck)
                this.CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read);
            InvolvedPartiesDTO retObj = new InvolvedPartiesDTO();
            CaseInvolvedPartiesDTO partiesDTO = this.CaseService.GetCaseInvolvedParties(caseNodeId);
            if (partiesDTO != null && partiesDTO.Parties != null)
            {
                retObj.Parties = partiesDTO.Parties.ToArray();
                retObj.PartiesLastUpdated = partiesDTO.LastUpdated;
            }
            List<EnumTypeItem> partyTypes = this.DossierPartyTypeHandler.GetAllPartyTypes(true);
            if (partyTypes != null)
                retObj.PartyTypes = partyTypes.ToArray();
            return retObj;
        }

        /// <summary>
        /// Chooses its data by which ids are set. With an action id, only that action is loaded,
        /// and log entries are narrowed to the task if a task id is also given. With only a task
        /// id, CheckValidTask resolves the instance and task for the case. With neither, every
        /// action of the guide is used. In every branch tgi is assigned, because it is needed for
        /// the pending lookup below.
        /// </summary>
        public UpdateWebPushResult GetWebPushUpdates(UpdateWebPushArgs args)
        {
            long? taskId = args.TaskId;
            long? actionId = args.ActionId;
            long caseNodeId = args.CaseNodeId;
            this.CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read);
            List<TaskActionLogEntry> logEntries;
            List<BaseAction> actions;
            TaskGuideInstance tgi;
            if (actionId.HasValue)
            {
                tgi = this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
                // AsSingleton wraps the single action so this branch yields a list, like the other
                // branches.
                actions = new TaskBaseActionHandler().GetAction(actionId.Value, typeof(WebPushAction)).AsSingleton().ToList();
                if (taskId.HasValue)
                {
                    TaskGuideItem task = this.TaskHandler.Get(taskId.Value);
                    // Log entries are matched by the task's ItemKey within this instance, not by
                    // the task id.
                    logEntries = this.TaskActionLogEntryHandler.GetLogEntriesForTask(tgi.Id, task.ItemKey);
                }
                else
                    logEntries = this.TaskActionLogEntryHandler.GetAllLogEntriesForTaskGuide(tgi.Id);
            }
            else if (taskId.HasValue)
            {
                TaskGuideItem task;
                this.CheckValidTask(caseNodeId, taskId.Value, out tgi, out task);
                logEntries = this.TaskActionLogEntryHandler.GetLogEntriesForTask(tgi.Id, task.ItemKey);
                // Actions for a task can be of any action type; the OfType filter below keeps only
                // the web-push ones.
                actions = new TaskBaseActionHandler().GetActionsForTask(taskId.Value, null);
            }
            else
            {
                tgi = this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
                logEntries = this.TaskActionLogEntryHandler.GetAllLogEntriesForTaskGuide(tgi.Id);
                actions = new TaskBaseActionHandler().GetAllActionsForTaskGuide(tgi.TaskGuideId, null);
            }
            // OfType drops elements that are not WebPushAction, including null, so a missing
            // action yields no update entries rather than an exception.
            IEnumerable<WebPushAction> webPushActions = actions.OfType<WebPushAction>();

            // A set of action ids awaiting asynchronous completion for this instance; each action
            // is flagged by a Contains lookup.
            HashSet<long> pendingAsyncActionIds = new WebPushPendingAsyncHandler().GetActionIdsFromTaskGuideInstance(tgi.Id);

            var updateArgs = webPushActions.Select(a => new UpdateWebPushResult.WebPushActionUpdateArgs { ActionId = a.Id, PendingAsync = pendingAsyncActionIds.Contains(a.Id) }).ToArray();
            
            // The guide may be null here; localization of log entries then defaults to false
            // through the null-conditional and coalescing operators.
            TaskGuide guide = this.GetTaskGuideFromCaseNodeId(caseNodeId, false);

            return new UpdateWebPushResult
            {
                UpdateArgs = updateArgs,
                LogEntries = logEntries.Select(e => e.PopulateDTO(tgi.TaskGuideKey, guide?.Localize ?? false)).ToList()
            };
        }

        /// <summary>
        /// The state validations are grouped in a lookup keyed by action primary key and handed to
        /// the handler, so each returned action already carries its Validations. PendingAsync is
        /// true only when the action id is in the pendingAsyncActions set.
        /// </summary>
        private LayoutActionDTO[] GetLayoutActionDTOs(TaskGuide taskGuide, HashSet<long> pendingAsyncActions)
        {
            ILookup<long, StateValidation> actionPrimaryKeyToValidationDictionary = this.StateValidationHandler.GetStateValidationsForGlobalActions(taskGuide.Id);
            List<BaseAction> baseActionList = new GlobalBaseActionHandler().GetActionsForTaskGuide(taskGuide.Id, actionPrimaryKeyToValidationDictionary);
            return baseActionList.Select(a =>
            {
                return new LayoutActionDTO()
                {
                    Id = a.Id,
                    Name = a.Name,
                    Title = a.Title,
                    Visible = a.Visible,
                    Description = a.Description,
                    IsWebPushAction = a is WebPushAction,
                    Validations = a.Validations.Select(v => v.CreateDTO()).ToList(),
                    RecordType = a.RecordType,
                    ButtonText = a.ButtonText,
                    PendingAsync = pendingAsyncActions.Contains(a.Id)
                };
            }).ToArray();
        }

        /// <summary>
        /// Variants come first, then variables. A variant is exposed as a bool-typed entry whose
        /// Value is its condition, with no title, not anonymous and not saved. For variants,
        /// ControlsDisplay is true for every one when the guide's DisplayVariants is "*"; otherwise
        /// it is true only when IsForDisplay matches the name and record type. Variables use
        /// IsForDisplay alone.
        /// </summary>
        private TaskGuideVarDTO[] GetTaskGuideVarDTOs(TaskGuide guide)
        {
            List<PrivaVia.Cabinet.Server.Server.Variants.Variant> variants = this.VariantDataHandler.GetFromTaskGuideId(guide.Id);
            List<Variable> variables = this.VariableHandler.GetFromTaskGuideId(guide.Id);
            return variants.Select(v => new TaskGuideVarDTO()
                {
                    IsVariant = true,
                    Name = v.Name,
                    Type = ExpressionType.BoolType.ToString(),
                    Value = v.Condition,
                    Title = null,
                    RecordType = v.RecordType,
                    IsAnonymous = false,
                    Saved = false,
                    ControlsDisplay = this.UseMissingDisplayVariantsInfoWorkaround(guide) || this.IsForDisplay(v.Name, v.RecordType, guide)
                })
                .Concat(variables.Select(v => new TaskGuideVarDTO()
                {
                    IsVariant = false,
                    Name = v.Name,
                    Type = v.Type,
                    Value = v.Value,
                    Title = v.Title,
                    RecordType = v.RecordType,
                    IsAnonymous = v.IsAnonymous,
                    Saved = v.Saved,
                    ControlsDisplay = this.IsForDisplay(v.Name, v.RecordType, guide)
                }))
                .ToArray();
        }

        /// <summary>
        /// Each validator's strings are localized with the guide's key and the guide's Localize
        /// flag.
        /// </summary>
        private StateValidatorDTO[] GetStateValidatorDTOs(TaskGuide guide)
        {
            IEnumerable<StateValidator> validators = this.StateValidatorHandler.GetFromTaskGuideId(guide.Id);
            return validators
                .Select(v => v.CreateDTO(s => TaskGuideUtility.Localize(s, guide.TaskGuideKey, guide.Localize)))
                .ToArray();
        }

        /// <summary>
        /// Produces the same variant-then-variable merge as GetTaskGuideVarDTOs, without
        /// ControlsDisplay. The ToList before the loop is required: the renaming mutates the
        /// materialized objects, and a lazy sequence would build fresh, unnamed DTOs on the next
        /// enumeration.
        /// </summary>
        public IReadOnlyList<VarDTO> GetVarDTOs(long taskGuideId)
        {
            List<PrivaVia.Cabinet.Server.Server.Variants.Variant> variants = this.VariantDataHandler.GetFromTaskGuideId(taskGuideId);
            List<Variable> variables = this.VariableHandler.GetFromTaskGuideId(taskGuideId);
            List<VarDTO> allVars = variants.Select(v => new VarDTO
            {
                IsVariant = true,
                Name = v.Name,
                Type = ExpressionType.BoolType.ToString(),
                Value = v.Condition,
                Title = null,
                RecordType = v.RecordType,
                IsAnonymous = false,
                Saved = false
            })
                                      .Concat(variables.Select(v => new VarDTO
                                      {
                                          IsVariant = false,
                                          Name = v.Name,
                                          Type = v.Type,
                                          Value = v.Value,
                                          Title = v.Title,
                                          RecordType = v.RecordType,
                                          IsAnonymous = v.IsAnonymous,
                                          Saved = v.Saved
                                      }))
                                      .ToList();
            // Only anonymous, unnamed entries get a name, and it is derived from the entry's
            // expression value.
            foreach (VarDTO varDTO in allVars.Where(v => v.IsAnonymousUnnamed()))
            {
                varDTO.Name = VarNamer.NameAnonymousExpression(varDTO.Value);
            }
            return allVars;
        }

        /// <summary>
        /// Mostly a field-by-field copy. ProgressCode is dereferenced three times, so it must be
        /// non-null or a NullReferenceException is thrown.
        /// </summary>
        public F2CaseDTO GetF2Case(F2Case f2Case)
        {
            F2CaseDTO caseDto = new F2CaseDTO();
            caseDto.CaseNumber = f2Case.F2CaseNumber;
            caseDto.CaseWorker = f2Case.CaseWorker;
            // Closed is true only for the Closed status. Every other status maps to false.
            caseDto.Closed = f2Case.Status == CaseBase.CaseStatus.Closed;
            caseDto.ClosedDate = f2Case.ClosedDate;
            caseDto.CprCvrNumber = f2Case.CprCvrNumber;
            caseDto.CreatedByUserName = f2Case.CreatedByUserName;
            // Only the date part is kept, so a case created at 14:35 reports midnight of the same
            // day.
            caseDto.CreatedDate = f2Case.CreatedDate.Date;
            caseDto.Deadline = f2Case.Deadline;
            caseDto.DeletionAction = f2Case.DisposalCodeName;
            caseDto.ExternalAccessCode = f2Case.DocumentAccessType;
            caseDto.ExternalId = f2Case.ExternalId;
            caseDto.JournalPlan = f2Case.JournalPlan;
            caseDto.JournalPlanCode = f2Case.JournalPlanCode;
            caseDto.Keywords = f2Case.Keywords;
            caseDto.LastUpdatedByUserName = f2Case.LastUpdatedByUserName;
            caseDto.ModifiedDate = f2Case.LastUpdated;
            caseDto.PreviousCaseNumber = f2Case.PreviousCaseNumber;
            caseDto.ProcessInstructions = f2Case.ActionCodeNames;
            caseDto.ProgressCodeCode = f2Case.ProgressCode.ExternalId;
            caseDto.ProgressCodeTitle = f2Case.ProgressCode.Code;
            caseDto.ProgressCodeDescription = f2Case.ProgressCode.Description;
            caseDto.ResponsibleName = f2Case.ResponsibleName;
            caseDto.ResponsibleUnit = f2Case.ResponsibleUnit;
            caseDto.SupplementaryCaseWorkerNames = f2Case.SupplementaryCaseWorkerNames;
            caseDto.Title = f2Case.Title;

            return caseDto;
        }


        /// <summary>
        /// Builds a minimal TaskGuideDTO for the party case details view. It has an empty process,
        /// no vars, and no variant identifiers, and carries only setup, field data and the raw
        /// info-field XML.
        /// </summary>
        public TaskGuideDTO GetTaskGuideForPartyCaseDetails(GetTaskGuideForPartyCaseDetailsArgs arg)
        {
            long caseNodeId = arg.CaseNodeId;
            this.CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read);

            TaskGuideInstance taskGuideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
            TaskGuide guide = this.TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);

            // Getting the infofields
            InfoFieldsDefinition infoFieldsDefinition = TaskGuideFieldsService.GetInfoFieldsFromId(guide.InfoFieldsXml_Id);
            SetupDTO setup = this.ReadSetup(guide.Id, taskGuideInstance.Id);
            FieldsDataDTO fieldsData = TaskGuideFieldsService.GetFieldsData(new GetFieldsDataArgs { CaseNodeId = caseNodeId }, infoFieldsDefinition, false, guide, null, null);

            // InfoFieldsXml_Id.Value throws InvalidOperationException when the guide has no
            // info-field id. The call at 236 receives the nullable id as it is.
            string infoFieldsXmlString = this.InfoFieldsXmlHandler.Get(guide.InfoFieldsXml_Id.Value).Content;

            return new TaskGuideDTO
            {
                Id = guide.Id,
                TaskGuideKey = guide.TaskGuideKey,
                Title = guide.LocalizedTitle,
                UsePregeneratedXaml = false,
                InfoFieldsXml = infoFieldsXmlString,
                Process = new ProcessDTO
                {
                    Tasks = new TaskDTO[0],
                    Processes = new ProcessDTO[0]
                },
                Setup = setup,
                FieldsData = fieldsData,
                Vars = new TaskGuideVarDTO[0],
                AllowVariantIdentifiersInVariants = false,
                LayoutVersion = guide.LayoutVersion ?? taskGuideInstance.DefaultLayoutVersion,
                RemoveIllegalCharacters = TaskManagementAppSettings.RemoveIllegalCharacters,
                Localize = guide.Localize
            };
        }

        /// <summary>
        /// VisibilityVarNames is indexed by variable name, and each entry under that name is a
        /// collection of record types. With no record type, the variable counts as a display
        /// variable when any of those collections is empty. With a record type, it counts when any
        /// collection contains that type. Example: collections {} and {"A"} give true for an empty
        /// record type, true for "A", and false for "B".
        /// </summary>
        private bool IsForDisplay(string varName, string recordType, TaskGuide guide)
        {
            if (string.IsNullOrEmpty(recordType))
                return guide.VisibilityVarNames[varName].Any(s => !s.Any());
            else
                return guide.VisibilityVarNames[varName].Any(s => s.Contains(recordType));
        }

        private bool UseMissingDisplayVariantsInfoWorkaround(TaskGuide guide)
        {
            // Only the exact string "*" turns this on. Any other value, including null, leaves it
            // off.
            return guide.DisplayVariants == "*";
        }

        /// <summary>
        /// Returns null, not an empty result, when the guide references a XAML type with no stored
        /// id. Layout regeneration is triggered first, so callers must handle null. When the guide
        /// is not found, the dictionary stays empty and the result has no details.
        /// </summary>
        public XamlFilesDTO GetXaml(GetXamlArgs args)
        {
            TaskGuide taskGuide = this.TaskGuideHandler.Get(args.TaskGuideId);
            RegisterXamlResult xaml = new RegisterXamlResult();
            {
                bool missingParts = false;
                if (taskGuide != null)
                {
                    // Every part is scanned before deciding, so a single missing id is enough to
                    // take the regeneration path.
                    foreach (KeyValuePair<XamlType, long?> kvp in taskGuide.XamlIds)
                    {
                        if (kvp.Value.HasValue)
                            xaml.XamlDict[kvp.Key] = this.XamlHandler.Get(kvp.Value.Value);
                        else
                            missingParts = true;
                    }
                    if (missingParts)
                    {
                        this.BackwardsCompatibleLayoutXmlGeneration(args.TaskGuideKey, taskGuide);
                        return null;
                    }
                }
            }
            // These are the client's checksums per XAML type. Content is sent only where the
            // stored checksum differs.
            Dictionary<XamlType, string> md5Dict = XamlTypeUtilities.XamlDictWrapperToDict<string>(args.Md5Dict);

            Dictionary<XamlType, Product.F2.Common.TaskManagement.XamlDetails> content = new Dictionary<XamlType, Product.F2.Common.TaskManagement.XamlDetails>();

            foreach (KeyValuePair<XamlType, Xaml> kvp in xaml.XamlDict)
            {
                // Indexing md5Dict throws KeyNotFoundException if the client omitted a type the
                // guide has. When checksums match, or the stored content is null, only the XamlId
                // is returned, so unchanged layouts are not resent.
                content[kvp.Key] = new Product.F2.Common.TaskManagement.XamlDetails
                {
                    XamlId = kvp.Value.Id,
                    Content = (kvp.Value.Content != null && kvp.Value.Md5 != md5Dict[kvp.Key]) ? kvp.Value.Content : null
                };
            }

            return new XamlFilesDTO
            {
                XamlDetails = new XmlSerializableDictionaryWrapper<Product.F2.Common.TaskManagement.XamlDetails>(XamlTypeUtilities.XamlDictToStringDict(content))
            };
        }

        public FieldsDataDTO GetInfoFieldsData(GetFieldsDataArgs args)
        {
            // CuttingEdge.Conditions throws an ArgumentNullException here when args is null,
            // before any database work.
            Condition.Requires(args, "args").IsNotNull();

            // The access check also returns the case entity, which is reused below instead of
            // loading it again.
            F2Case f2Case = this.CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Read);
            TaskGuideInstance taskGuideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(args.CaseNodeId, true);

            TaskGuide taskGuide = this.TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);

            InfoFieldsDefinition infoFieldsDefinition = TaskGuideFieldsService.GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);
            // Lazy defers building the variable calculation environment until the field service
            // actually asks for it.
            Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment = this.GetLazyVarCalculationEnvironment(taskGuideInstance, infoFieldsDefinition, false, true, null, f2Case);

            return TaskGuideFieldsService.GetFieldsDataWithSearchTemplateResults(f2Case, taskGuide, infoFieldsDefinition, false, lazyVarCalculationEnvironment, null);
        }

        /// <summary>
        /// Each lookup depends on the previous one. If there is no extension record, no instance is
        /// loaded, taskGuide and infoFieldsDefinition stay null, and both lists come back empty
        /// instead of null.
        /// </summary>
        public GetCaseFieldRelatedDataResult GetCaseFieldRelatedData(GetCaseFieldRelatedDataArgs arg)
        {
            Condition.Requires(arg, "arg").IsNotNull();

            this.CheckCaseAccess(arg.CaseNodeId, CaseService.AccessTypeEnum.Read);

            ExtensionRecordDTO extensionRecord = ExtensionRecordService.GetCaseInfo(arg.CaseNodeId, arg.IncludeLists, false, false);
            TaskGuideInstance taskGuideInstance = extensionRecord != null
                ? this.TaskGuideInstanceHandler.GetFromCaseNodeId(arg.CaseNodeId, true)
                : null;

            // The guard reads TaskGuide_Id, while the load uses TaskGuideId.
            TaskGuide taskGuide = taskGuideInstance?.TaskGuide_Id == null
                ? null
                : this.TaskGuideHandler.Get(taskGuideInstance.TaskGuideId);

            InfoFieldsDefinition infoFieldsDefinition = taskGuide != null
                ? TaskGuideFieldsService.GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id)
                : null;

            List<DocumentField> fieldDataDocuments = infoFieldsDefinition != null
                ? TaskGuideFieldsService.GetFieldDataDocuments(extensionRecord, infoFieldsDefinition).ToList()
                : new List<DocumentField>();

            List<NavigationSimpleCase> fieldDataCases = infoFieldsDefinition != null
                ? TaskGuideFieldsService.BuildFieldDataCases(extensionRecord, infoFieldsDefinition).ToList()
                : new List<NavigationSimpleCase>();

            return new GetCaseFieldRelatedDataResult
            {
                ExtensionRecord = extensionRecord,
                DocumentFieldDocuments = fieldDataDocuments,
                CaseFieldCases = fieldDataCases
            };
        }


        /// <summary>
        /// The public entry point always checks case access. The internal variant lets callers with
        /// an already verified instance skip both checks.
        /// </summary>
        public SetupDTO GetSetup(GetSetupArgs arg)
        {
            return this.GetSetupInternal(arg, checkCaseAccess: true);
        }

        /// <summary>
        /// When a taskGuideInstance is supplied, arg.GuideId is not checked against the case.
        /// Otherwise CheckValidTaskGuide validates it and provides the instance.
        /// </summary>
        private SetupDTO GetSetupInternal(GetSetupArgs arg, bool checkCaseAccess, TaskGuideInstance taskGuideInstance = null)
        {
            if (checkCaseAccess)
                this.CheckCaseAccess(arg.CaseNodeId, CaseService.AccessTypeEnum.Read);
            if (taskGuideInstance == null)
                this.CheckValidTaskGuide(arg.CaseNodeId, arg.GuideId, out taskGuideInstance);
            return this.ReadSetup(taskGuideInstance.TaskGuideId, taskGuideInstance.Id);
        }

        public SetupDTO GetSetupGroups(GetSetupGroupsArgs args)
        {
            return this.GetSetupGroupsInternal(args, checkCaseAccess: true);
        }

        /// <summary>
        /// Same pattern as GetSetupInternal, but passes GroupKeys so ReadSetup can restrict the
        /// result to those groups.
        /// </summary>
        private SetupDTO GetSetupGroupsInternal(GetSetupGroupsArgs args, bool checkCaseAccess, TaskGuideInstance taskGuideInstance = null)
        {
            if (checkCaseAccess)
                this.CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Read);
            if (taskGuideInstance == null)
                this.CheckValidTaskGuide(args.CaseNodeId, args.GuideId, out taskGuideInstance);
            return this.ReadSetup(taskGuideInstance.TaskGuideId, taskGuideInstance.Id, args.GroupKeys);
        }

        /// <summary>
        /// Builds display titles for task guide search. The first pass collects, per title, every
        /// task guide key and process step seen. The second pass appends the key and/or the step to
        /// a title only when that title's collection holds more than one entry, so titles that are
        /// unique need no suffix. Rows come from the database unless the caller supplies
        /// dataSource.
        /// </summary>
        public List<TaskGuideSearchInfo> GetAllPersistedTaskGuideSearchInfo(List<TaskGuideSearchInfo> dataSource = null)
        {
            List<TaskGuideSearchInfo> rawGuidesSearchInfos;
            if (dataSource == null)
            {
                GenericHandler<TaskGuideSearchInfo> handler = new GenericHandler<TaskGuideSearchInfo>();
                // The LEFT JOIN keeps guides that have no process step enum type.
                string sql = @"
SELECT DISTINCT
  tg.Title,
  tg.TaskGuideKey,
  tg.ProcessStepEnumTypeId,
  et.title AS ProcessStepEnumTypeTitle
FROM TaskGuide tg
LEFT JOIN EnumTypes et
  ON et.id = tg.ProcessStepEnumTypeId";
                rawGuidesSearchInfos = handler.ReadFromRawSql(sql, null);
            }
            else
            {
                rawGuidesSearchInfos = dataSource;
            }
            Dictionary<string, TaskGuideSearchInfoStat> stats = new Dictionary<string, TaskGuideSearchInfoStat>();
            foreach (TaskGuideSearchInfo rawGuideSearchInfo in rawGuidesSearchInfos)
            {
                // Title is a dictionary key, so a row with a null title makes ContainsKey throw
                // ArgumentNullException.
                if (!stats.ContainsKey(rawGuideSearchInfo.Title))
                    stats[rawGuideSearchInfo.Title] = new TaskGuideSearchInfoStat();
                TaskGuideSearchInfoStat stat = stats[rawGuideSearchInfo.Title];
                // Null and empty keys are both stored as "", so they count as one value when
                // deciding whether a title needs a suffix.
                string taskGuideKey = string.IsNullOrEmpty(rawGuideSearchInfo.TaskGuideKey)
                    ? ""
                    : rawGuideSearchInfo.TaskGuideKey;
                stat.Keys.Add(taskGuideKey);
                string processStepEnumTypeId = string.IsNullOrEmpty(rawGuideSearchInfo.ProcessStepEnumTypeId)
                    ? ""
                    : rawGuideSearchInfo.ProcessStepEnumTypeId;
                stat.Steps.Add(processStepEnumTypeId);
            }

            List<TaskGuideSearchInfo> resultSearchInfos = new List<TaskGuideSearchInfo>();
            foreach (TaskGuideSearchInfo rawGuideSearchInfo in rawGuidesSearchInfos)
            {
                string key = null;
                if (stats[rawGuideSearchInfo.Title].Keys.Count > 1)
                {
                    key = rawGuideSearchInfo.TaskGuideKey;
                }
                string step = null;
                if (stats[rawGuideSearchInfo.Title].Steps.Count > 1)
                {
                    step = rawGuideSearchInfo.ProcessStepEnumTypeId;
                }
                // The suffix is built from the key and step, either of which may be null when it
                // is not needed for the title.
                var secondTitlePart = PrivaVia.StringUtility.Utility.SmartJoin(" (", ")", ", ", key, step);
                // Only the title is changed. The key and step are copied from the raw row
                // unmodified.
                resultSearchInfos.Add(new TaskGuideSearchInfo { Title = rawGuideSearchInfo.Title + secondTitlePart, TaskGuideKey = rawGuideSearchInfo.TaskGuideKey, ProcessStepEnumTypeId = rawGuideSearchInfo.ProcessStepEnumTypeId });
            }
            return resultSearchInfos;
        }

        /// <summary>
        /// The instance lookup here can yield null, and that is treated as no task guide. An
        /// instance can also exist with HasTaskGuide false.
        /// </summary>
        public bool HasTaskGuide(long caseNodeId)
        {
            this.CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read);
            var taskGuideInstance = this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, false);
            if (taskGuideInstance == null)
                return false;
            return taskGuideInstance.HasTaskGuide;
        }

        /// <summary>
        /// Unlike HasTaskGuide, this reports only whether an instance exists, whatever its
        /// HasTaskGuide value.
        /// </summary>
        public bool HasTaskGuideInstance(long caseNodeId)
        {
            this.CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read);
            return this.TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, false) != null;
        }
    }
}
