/*
 * Defines one node of the task guide tree, carrying description text, an optional list data
 * source, and three lists of state validations used when completing, uncompleting and saving field
 * data. A task is either built from a parsed definition by the argument constructor, or created
 * empty and then filled by Load. Load restores base state, calls the LoadDynamicData hook and
 * replaces the validation lists with stored ones split by context. PopulateDTO and Save enumerate
 * those lists, so one of these two paths must run first. LoadDataSource resolves the data-source
 * variable string against a calculation environment into extension rows, which then feed the DTO,
 * GetDataSourceIds and GetFieldValuesFromDataSource. PopulateDTO also gathers action scripts for
 * debugging, and protected helpers turn party numbers into parties and expose a record's fields as
 * identifiers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Collections.Dictionary;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.Variants;
using CuttingEdge.Conditions;
using log4net;
using PrivaVia.Cabinet.Server.Server.Party;
using System.Xml.Linq;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using Types = PrivaVia.F2.UIRules.Utility.Types;
    /// <summary>
    /// Represents one node in the <see cref="PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuide"/> tree.
    /// </summary>
    [Database.Generic.Relation("TaskGuideTaskItem", BaseTypeRelationColumn = "TaskGuideItem_Id")]
    public class Task : TaskGuideItem, IClassHierarchyBase
    {
        /// <summary>
        /// Hides the base logger so entries are tagged with the Task type; the party lookup helpers
        /// below write their Info, Warn and Error messages here.
        /// </summary>
        protected static new readonly ILog Logger = LogManager.GetLogger(typeof(Task));
        /// <summary>
        /// Hides the base localizer; it is called with a format string and its arguments to build
        /// the user-facing party messages.
        /// </summary>
        protected new static PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;

        /// <summary>
        /// Gets the data source for the list, eg. var varName
        /// </summary>
        public string DataSourceValue { get; protected set; }

        /// <summary>
        /// Gets the definition for the icon
        /// </summary>
        public string IconDefinition { get; protected set; }

        /// <summary>
        /// Returns true if data source has a non blank value.
        /// </summary>
        [Database.Generic.Mapping(Database.Generic.Field.Simple)]
        public bool HasDataSource => DataSourceValue != null;

        /// <summary>
        /// Returns the record type from the data source, or <c>null</c> if no proper data source is defined.
        /// </summary>
        [Database.Generic.Mapping(Database.Generic.Field.Simple)]
        public string DataSourceRecordType => DataSource?.RecordType;

        /// <summary>
        /// Gets the fields from the data source.
        /// </summary>
        /// <param name="fieldName">fieldname in the records.</param>
        /// <returns>The script values.</returns>
        public IEnumerable<(Guid Id, object Value)> GetFieldValuesFromDataSource(string fieldName)
        {
            // Returns null, not an empty sequence, when no rows are loaded. Each row is cast to
            // ExtensionRecord and indexed by field name lazily, as the caller enumerates.
            return DataSourceList?.Select(r => (r.Id, ((ExtensionRecord)r)[fieldName]));
        }

        /// <summary>
        /// The constructor sets a placeholder holding only the record type; LoadDynamicListData
        /// replaces it with the LoadDataSource result, or with null when there is no data source.
        /// </summary>
        protected DataSourceInfo DataSource { get; set; } = null;

        /// <summary>
        /// Null both when DataSource is null and while only the constructor placeholder exists,
        /// because that placeholder leaves Value null.
        /// </summary>
        protected List<PrivaVia.Product.F2.Common.Extensions.ExtensionRow> DataSourceList => DataSource?.Value;

        /// <summary>
        /// Gets/sets the shared data used by all instances of this task within a single workflow to
        /// keep track of the order in which the tasks appear on the frontend
        /// </summary>
        protected Dictionary<Guid, TaskDynamicListData> TaskDynamicListData { get; set; }

        private StateValidationHandler _stateValidationHandler;
        /// <summary>
        /// Created on first use and then reused for every validation saved through
        /// SaveStateValidations on this instance.
        /// </summary>
        protected StateValidationHandler StateValidationHandler => _stateValidationHandler ?? ( _stateValidationHandler = new StateValidationHandler() );

        private TaskDynamicListDataHandler _taskDynamicListDataHandler;
        /// <summary>
        /// Created lazily on first access, like the validation handler above.
        /// </summary>
        protected TaskDynamicListDataHandler TaskDynamicListDataHandler => _taskDynamicListDataHandler ?? ( _taskDynamicListDataHandler = new TaskDynamicListDataHandler() );

        #region Var Calculation

        private VarNamer _varNamer;
        /// <summary>
        /// One caching namer per task, so repeated string-to-name conversions in LoadDataSource
        /// reuse the same instance.
        /// </summary>
        protected VarNamer VarNamer => _varNamer ?? (_varNamer = VarNamer.CreateCachingVarNamer());

        /// <summary>
        /// Built from the definition in the constructor, replaced in Load by the stored validations
        /// whose context is CompleteTask, persisted in Save and exported in PopulateDTO.
        /// </summary>
        [Database.Generic.Mapping(Database.Generic.Field.Simple)]
        private List<StateValidation> CompleteTaskValidations { get; set; }

        /// <summary>
        /// Same lifecycle as CompleteTaskValidations, using the UncompleteTask context.
        /// </summary>
        [Database.Generic.Mapping(Database.Generic.Field.Simple)]
        private List<StateValidation> UncompleteTaskValidations { get; set; }

        /// <summary>
        /// Same lifecycle as CompleteTaskValidations, using the SaveFieldData context.
        /// </summary>
        [Database.Generic.Mapping(Database.Generic.Field.Simple)]
        private List<StateValidation> SaveFieldDataValidations { get; set; }

        #endregion

        /// <summary>
        /// Leaves the three validation lists null, so Load must run before Save or PopulateDTO,
        /// which enumerate them.
        /// </summary>
        public Task() { }
        public Task(TaskConstructorArgs args) : base(args)
        {
            // A missing description or introduction becomes an empty string, while the description
            // document id stays null.
            this.Description = args.TaskDefinition.Description?.Text ?? "";
            this.Introduction = args.TaskDefinition.Introduction?.Text ?? "";
            this.DescriptionDocumentId = args.TaskDefinition.Description?.DocumentId;
            // Null when the definition has no data source; HasDataSource and the placeholder
            // created below both depend on this value.
            this.DataSourceValue = args.TaskDefinition.DataSource?.Value;
            this.IconDefinition = args.TaskDefinition.Icon?.GetIconDefinition();
            // A missing Complete section yields an empty list rather than null, so later
            // enumeration needs no null check.
            this.CompleteTaskValidations = (args.TaskDefinition.Complete?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.CompleteTask)).ToList();
            // Externals are registered on every validation with this task as owner, and only after
            // the whole list is built.
            this.CompleteTaskValidations.ForEach(a => a.RegisterExternals(this));
            this.UncompleteTaskValidations = (args.TaskDefinition.Uncomplete?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.UncompleteTask)).ToList();
            this.UncompleteTaskValidations.ForEach(a => a.RegisterExternals(this));
            this.SaveFieldDataValidations = (args.TaskDefinition.Save?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.SaveFieldData)).ToList();
            this.SaveFieldDataValidations.ForEach(a => a.RegisterExternals(this));
            // At construction only the record type name is known. The rows and the matched
            // variable name stay null until LoadDataSource runs with a calculation environment.
            if (HasDataSource)
            {
                this.DataSource = new DataSourceInfo
                { RecordType = args.TaskDefinition.DataSource.RecordType.Name, Value = null, VarName = null };
            }
        }

        /// <summary>
        /// Order matters: base state first, then the dynamic data hook, then the validation lists.
        /// A stored validation whose context is none of the three is dropped from every list.
        /// </summary>
        public override void Load(TaskLoadArgs args)
        {
            base.Load(args);
            LoadDynamicData(new LoadDynamicDataArgs(args.GuideInstance, args.InfoFields, args.LazyVarCalculationEnvironment, args.AssignedDossiers, args.DynamicListData));
            CompleteTaskValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.CompleteTask).ToList();
            UncompleteTaskValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.UncompleteTask).ToList();
            SaveFieldDataValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.SaveFieldData).ToList();
        }

        /// <summary>
        /// Resolves a variable string to the rows it holds. It tries the local scope first, using
        /// the raw string and then the name VarNamer derives from it. If no instance is found
        /// there, it uses the global environment entry for the raw string. Row dictionaries become
        /// ExtensionRows by their record id, and the record type comes from the variable's list
        /// type.
        /// </summary>
        public DataSourceInfo LoadDataSource(string varString, VarCalculationEnvironment varEnv)
        {
            varEnv.Requires(nameof(varEnv)).IsNotNull();
            var ret = new DataSourceInfo();

            InfoFieldsDefinition infoFields = varEnv.InfoFields;
            // Indexes every row of every list by Id. ToDictionary throws on an id repeated across
            // lists, and a record id absent here makes the lookups below throw
            // KeyNotFoundException.
            Dictionary<Guid, ExtensionRow> extensionRows = varEnv.FieldsDataDTO.Data.Lists.SelectMany(l => l.Rows)
                .ToDictionary(r => r.Id);

            VarInstance varInstance = null;
            // Only the first scope instance under the empty-string key is used. If that key is
            // absent or its list is empty, varInstance stays null and the global lookup decides.
            if (varEnv.VarValues.TryGetValue("", out var firstScopeList) && firstScopeList.Any())
            {
                IVarScopeInstance varScopeInstance = firstScopeList[0];
                varInstance = varScopeInstance.GetVarInstance(varString);
                if (varInstance == null)
                {
                    // NOTE: We try to calculate the variable name from the string because the var could have been stored
                    // with the variable name instead of the variable string. Generally speaking, the variable name is to be considered the correct thing
                    ret.VarName = VarNamer.GetVarNameFromString(varString);
                    // If the derived name also has no instance, VarName keeps the derived name and
                    // varInstance stays null, so the global branch may still overwrite VarName.
                    varInstance = varScopeInstance.GetVarInstance(ret.VarName);
                }
                else
                {
                    ret.VarName = varString;
                }
            }
            // Read before the global branch, which replaces it with the type declared for the
            // field.
            var varType = varInstance?.Var?.Type;
            // The global environment is consulted only when no scoped instance was found, and it
            // is keyed by the raw string, not by the derived name.
            if (varInstance == null && varEnv.GlobalCalculationEnvironment.TryGetValue(varString, out var globalValue))
            {
                // A value that is not enumerable, including null, yields an empty row list.
                if (globalValue is IEnumerable globalEnumerable)
                {
                    // Cast is lazy, so an element that is not a string-keyed dictionary throws
                    // InvalidCastException only when ToList enumerates below.
                    IEnumerable<IReadOnlyDictionary<string, object>> globalList = globalEnumerable.Cast<IReadOnlyDictionary<string, object>>();
                    ret.Value = globalList.Select(r => extensionRows[VarCalculation.GetRecordId(r)]).ToList();
                }
                else
                {
                    ret.Value = new List<ExtensionRow>();
                }
                // First throws InvalidOperationException when no field declaration has exactly
                // this name.
                varType = varEnv.FieldsDataDTO.FieldDeclarations.First(f => f.Name == varString).Type;
                ret.VarName = varString;
            }
            else
            {
                // With no instance, or an instance whose value is null or not enumerable, Value is
                // empty. VarName is then null or the derived name, depending on the scope lookup
                // above.
                if (varInstance?.Value is IEnumerable instanceEnumerable)
                {
                    IEnumerable<IReadOnlyDictionary<string, object>> instanceList = instanceEnumerable.Cast<IReadOnlyDictionary<string, object>>();
                    ret.Value = instanceList.Select(r => extensionRows[VarCalculation.GetRecordId(r)]).ToList();
                }
                else
                {
                    ret.Value = new List<ExtensionRow>();
                }
            }
            // varType is null when neither lookup found the variable, and it is passed on
            // unchanged.
            ret.RecordType = GetRecordTypeForList(varType, varEnv.InfoFields);
            return ret;
        }

        /// <summary>
        /// Returns a lookup of extension IDs, to assist in padlock evaluation
        /// </summary>
        public IEnumerable<Guid> GetDataSourceIds(Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            // With a data source, the ids come from rows resolved freshly on each call, which
            // forces the lazy environment. Without one, the result is a single Guid.Empty rather
            // than an empty list.
            if (HasDataSource)
            {
                DataSourceInfo dataSourceInfo = LoadDataSource(DataSourceValue, lazyVarCalculationEnvironment.Value);
                var list = dataSourceInfo.Value;
                return list.Select(record => record.Id).ToList();
            }
            else
            {
                return new List<Guid> { Guid.Empty };
            }
        }

        private string GetRecordTypeForList(string listType, PrivaVia.Product.F2.Common.TaskManagement.Fields.InfoFieldsDefinition infoFields)
        {
            // Looks up the record type through the info fields by list type name and returns only
            // its name.
            var recordType = infoFields.GetRecordTypeFromListTypeName(listType, true);
            return recordType.Name;
        }

        /// <summary>
        /// Resolves DataSource against the environment, then stores the caller's shared ordering
        /// dictionary. The lazy environment is forced only when the task has a data source.
        /// </summary>
        protected void LoadDynamicListData<T>(LoadDynamicDataArgs args) where T : TaskDynamicListData
        {
            args.InfoFields.Requires(nameof(args.InfoFields)).IsNotNull();
            // Both checks throw when their argument is null, before any loading happens.
            args.LazyVarCalculationEnvironment.Requires(nameof(args.LazyVarCalculationEnvironment)).IsNotNull();
            // load source list
            DataSource = HasDataSource ? LoadDataSource(DataSourceValue, args.LazyVarCalculationEnvironment.Value) : null;
            // Load order
            TaskDynamicListData = args.DynamicListData;
        }

        /// <summary>
        /// Hook called from Load. This version only checks its arguments and loads nothing, so a
        /// subclass that needs data source rows must override it, for example by calling
        /// LoadDynamicListData.
        /// </summary>
        protected virtual void LoadDynamicData(LoadDynamicDataArgs args)
        {
            args.InfoFields.Requires(nameof(args.InfoFields)).IsNotNull();
            args.LazyVarCalculationEnvironment.Requires(nameof(args.LazyVarCalculationEnvironment)).IsNotNull();
        }

        /// <summary>
        /// Empty hook for subclasses; this class persists no dynamic data.
        /// </summary>
        protected virtual void SaveDynamicData(TaskGuideInstance taskGuideInstance)
        {
        }

        /// <summary>
        /// Carries Load's values into LoadDynamicData; the properties are set only in the
        /// constructor.
        /// </summary>
        public class LoadDynamicDataArgs
        {
            public TaskGuideInstance TaskGuideInstance { get; private set; }
            public InfoFieldsDefinition InfoFields { get; private set; }
            public Lazy<VarCalculationEnvironment> LazyVarCalculationEnvironment { get; private set; }
            public List<AssignedDossierDTO> AssignedDossiers { get; private set; }
            public Dictionary<Guid, TaskDynamicListData> DynamicListData { get; private set; }
            public LoadDynamicDataArgs(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, List<AssignedDossierDTO> assignedDossiers, Dictionary<Guid, TaskDynamicListData> dynamicListData)
            {
                TaskGuideInstance = taskGuideInstance;
                InfoFields = infoFields;
                LazyVarCalculationEnvironment = lazyVarCalculationEnvironment;
                AssignedDossiers = assignedDossiers;
                DynamicListData = dynamicListData;
            }
        }

        /// <summary>
        /// Result of LoadDataSource: the variable name actually matched, which may be the derived
        /// name or null, the record type name and the resolved rows.
        /// </summary>
        public class DataSourceInfo
        {
            public string VarName { get; set; }
            public string RecordType { get; set; }
            public List<ExtensionRow> Value { get; set; }
        }

        /// <summary>
        /// Persists the base item first, then each validation list. No record type is passed for
        /// any of them.
        /// </summary>
        public override void Save(SaveArgs args)
        {
            base.Save(args);
            SaveStateValidations(CompleteTaskValidations, null, args.StateValidators);
            SaveStateValidations(UncompleteTaskValidations, null, args.StateValidators);
            SaveStateValidations(SaveFieldDataValidations, null, args.StateValidators);
        }

        /// <summary>
        /// Each validation resolves its validator reference for the record type, registers its
        /// foreign keys, and only then is saved through the shared handler.
        /// </summary>
        protected void SaveStateValidations(IEnumerable<StateValidation> stateValidations, string recordType, StateValidatorsArgs stateValidators)
        {
            foreach (var stateValidation in stateValidations)
            {
                stateValidation.RegisterValidatorReference(stateValidators, recordType);
                stateValidation.RegisterForeignKeys();
                StateValidationHandler.Save(stateValidation);
            }
        }

        /// <summary>
        /// outputs CreateDTO
        /// </summary>
        /// <returns></returns>
        public virtual PrivaVia.Product.F2.Common.TaskManagement.TaskDTO CreateDTO()
        {
            // PopulateDTO casts its item to TaskDTO, so an override of this method must still
            // return a TaskDTO or a subclass of it.
            return new PrivaVia.Product.F2.Common.TaskManagement.TaskDTO
            {
                TaskTypeName = "Task"
            };
        }

        /// <summary>
        /// Populats the TaskDTO
        /// </summary>
        /// <param name="item"></param>
        /// <param name="args"></param>
        public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            base.PopulateDTO(item, args);
            // Throws InvalidCastException when the item is not a TaskDTO.
            TaskDTO task = (TaskDTO)item;
            // Debug scripts are collected only when enabled for the guide's case node, in two
            // passes: actions attached to this item, then actions referenced from the header
            // layout.
            if (TaskManagementAppSettings.RubyDebugEnabled(null, args.GuideInstance.CaseNodeId))
            {
                ItemActionHandler itemActionHandler = new ItemActionHandler();
                // Each entry's context comes from GetRubyScriptContextInfo, e.g. "CaseAction for
                // WebPush(Key=k)".
                List<ItemAction> itemActions = itemActionHandler.GetRecursive(Id, ActionSourceType.TaskGuideItem);
                task.RubyDebug = GetRubyScripts(task.RubyDebug, itemActions,
                    ia => GetRubyScriptContextInfo(ia));

                // Reference ids are deduplicated before fetching, but GetRubyScripts still adds
                // one entry per matching reference.
                List<RubyDebugActionReference> actionReferences = args.ActionReferenceExtractor(task.HeaderLayoutXml);
                itemActions = itemActionHandler.GetRecursiveFromTaskActions(actionReferences.Select(ar => ar.Id)
                    .Distinct().ToList());
                Func<ItemAction, string> getContextInfo = ia =>
                {
                    // First throws InvalidOperationException if a fetched action's Source_Id
                    // matches no reference.
                    RubyDebugActionReference actionRef =
                        actionReferences.First(ar => ar.Id == ia.Source_Id);

                    // A web push reference gives e.g. CaseAction for "X" in header layout; any
                    // other reference uses its title instead.
                    return actionRef.IsWebPushAction
                        ? $"{(ia.TargetType == ActionTargetType.Case ? "CaseAction" : "RelatedItemAction")} for \"{ia.ExecutedOn}\" in header layout"
                        : $"Action \"{actionRef.Title}\" in header layout";
                };

                // Appends to the list from the first pass instead of replacing it.
                task.RubyDebug = GetRubyScripts(task.RubyDebug, itemActions, getContextInfo, actionReferences);
            }
            // Completion and notes come from the per-request item instance, while description and
            // introduction are localized for each request.
            task.IsComplete = args.ItemInstance.IsComplete;
            task.Description = LocalizeForPopulateDTO(Description, args);
            task.Introduction = LocalizeForPopulateDTO(Introduction, args);
            task.DescriptionDocuments = args.DescriptionDocuments;
            // Before LoadDataSource replaces the constructor placeholder, the variable is null
            // while the record type is already set.
            task.DataSourceVariable = DataSource?.VarName;
            task.DataSourceRecordType = DataSource?.RecordType;
            task.IconDefinition = IconDefinition;
            task.NoteId = args.ItemInstance.NoteId;
            task.NotePassKey = args.ItemInstance.NotePassKey;
            task.Notes = args.ItemInstance.Notes;
            task.NotesVersion = args.ItemInstance.NotesVersion;
            // Throws when the lists were never set, i.e. after parameterless construction without
            // Load.
            task.CompleteTaskValidations = CompleteTaskValidations.Select(v => v.CreateDTO()).ToList();
            task.UncompleteTaskValidations = UncompleteTaskValidations.Select(v => v.CreateDTO()).ToList();
            task.SaveFieldDataValidations = SaveFieldDataValidations.Select(v => v.CreateDTO()).ToList();
        }

        /// <summary>
        /// Starts a new list when accumulated is null and skips actions with blank scripts. Without
        /// references, each action adds one entry with ListName null. With references, it adds one
        /// entry per reference whose Id equals the action's Source_Id, so two matching references
        /// give two entries differing only in ListName, and none adds nothing.
        /// </summary>
        protected List<RubyDebugItemDTO> GetRubyScripts(List<RubyDebugItemDTO> accumulated, List<ItemAction> itemActions,
            Func<ItemAction, string> getContextInfo, List<RubyDebugActionReference> actionReferences = null)
        {
            accumulated ??= new List<RubyDebugItemDTO>();

            if (itemActions != null)
                foreach (ItemAction ia in itemActions)
                    if (!string.IsNullOrWhiteSpace(ia.Script))
                    {
                        if (actionReferences == null)
                        {
                            RubyDebugItemDTO rubyDebugItem = new RubyDebugItemDTO
                            {
                                Script = ia.Script,
                                ItemActionId = ia.Id,
                                ContextInfo = getContextInfo.Invoke(ia),
                                ListName = null
                            };
                            accumulated.Add(rubyDebugItem);
                        }
                        else
                            foreach (RubyDebugActionReference actionRef in actionReferences.Where(ar => ar.Id == ia.Source_Id))
                            {
                                RubyDebugItemDTO rubyDebugItem = new RubyDebugItemDTO
                                {
                                    Script = ia.Script,
                                    ItemActionId = ia.Id,
                                    ContextInfo = getContextInfo.Invoke(ia),
                                    ListName = actionRef.ListName
                                };
                                accumulated.Add(rubyDebugItem);
                            }
                    }

            return accumulated;
        }

        /// <summary>
        /// Case target with a web push keyed k gives "CaseAction for WebPush(Key=k)"; any other
        /// target and trigger gives "RelatedItemAction for " plus the enum name.
        /// </summary>
        private string GetRubyScriptContextInfo(ItemAction itemAction)
        {
            var actionType = itemAction.TargetType == ActionTargetType.Case ? "CaseAction" : "RelatedItemAction";
            var exeOn = itemAction.ExecutedOn == ExecuteOnActions.WebPushAction ? "WebPush(Key=" + itemAction.WebActionKey + ")" : itemAction.ExecutedOn.ToString();
            return actionType + " for " + exeOn;
        }

        /// <summary>
        /// Calculates tree values and counts to prepare the data for calling the function CreateDTO
        /// </summary>
        /// <param name="guide"></param>
        /// <param name="parent">the parent node</param>
        /// <param name="level">the level of the child in the tree</param>
        /// <param name="count">keep track on the computed values for the tree</param>
        /// <returns></returns>
        public override void CalculateTreeValues(TaskGuide guide, TaskGuideItem parent, int level, ref int count)
        {
            base.CalculateTreeValues(guide, parent, level, ref count);

            // Takes two adjacent counter values, leaving no range for children: with count 5 on
            // entry, TreeLeft is 5, TreeRight is 6 and count leaves as 7.
            TreeLevel = level;
            TreeLeft = count++;
            TreeRight = count++;
        }

        protected string GetFieldNameOrValue(FieldRefDefinition f)
        {
            // Null definition gives null.
            return f?.GetEncodedFieldNameOrValue();
        }

        /// <summary>
        /// Execute the task in order to save any values typed in by the user.
        /// </summary>
        public virtual ExecuteTaskResult ExecuteTask(ExecuteTaskArgs args,
            TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            // Saves nothing and always reports Ok with the guide instance id and this item's key,
            // marked transactional; subclasses override it to act on args.
            ExecuteTaskResult res = new ExecuteTaskResult { Status = ExecuteTaskResult.StatusType.Ok };
            res.TaskGuideInstanceId = taskGuideInstance.Id;
            res.ItemKey = ItemKey;
            res.TransactionalTaskExecution = true;
            return res;
        }

        #region UtilityFunctions

        /// <summary>
        /// Takes a set of fields and values (e.g. a list of customer answers) and returns
        /// a corresponding partyreference or null if the information is not available 
        /// or the partyreference could not be determined.
        /// 
        /// It is strong recommended that you always provide throwOnError=true, use a validation
        /// object to validate the data, or call this with encodings for party and organization
        /// numbers that should never fail. Otherwise you get an incomplete task with an invalid
        /// state as the result.
        /// 
        /// Warnings returned in the "warnings" list are system warnings that should be identified 
        /// and fixed as soon as possible, therefore they are logged by log4net. All paramters are
        /// mandatory.
        /// </summary>
        protected EsdhParty ConvertPartyNumbersToEsdhParty(
            IReadOnlyDictionary<string, object> fields, List<string> warnings, string partyNoEncoding, string organizationNoEncoding, 
            bool throwOnError, string validationProblemMessage)
        {
            // The severity word appears only in the log text; the behaviour itself depends on
            // throwOnError in the error helper.
            var severity = throwOnError ? "error" : "warning";

            var partyNoRaw = FieldRefUtility.GetMergedValue(partyNoEncoding, fields);
            int? partyNo = null;
            // A null or non-integer raw value leaves partyNo null.
            if (int.TryParse(partyNoRaw, out var partyNoInt)) partyNo = partyNoInt;
            // A missing number fails only when an encoding was given. With a null encoding and no
            // number, the method returns null without any warning.
            if (!partyNo.HasValue && partyNoEncoding != null)
            {
                var logMessage = $"Task guide {severity}: {validationProblemMessage} Party number could not be determined: {FieldRefUtility.FieldRefInfo(partyNoEncoding, partyNoRaw, "PartyNo")}. Party number should be an integer.";
                var detailedUserMessage = _("Missing party number.");
                return ConvertPartyNumbersErrorHelper(validationProblemMessage, detailedUserMessage, logMessage, throwOnError, warnings);
            }
            else
            {
                if (partyNo.HasValue)
                {
                    var organizationNoRaw = FieldRefUtility.GetMergedValue(organizationNoEncoding, fields);
                    int? organizationNo = null;
                    if (int.TryParse(organizationNoRaw, out var organizationNoInt)) organizationNo = organizationNoInt;
                    // A null or empty organization number means no organization; only a non-empty
                    // non-integer value fails, so "" passes while "12a" reports an error.
                    if(!organizationNo.HasValue && !string.IsNullOrEmpty(organizationNoRaw))
                    {
                        var logMessage = $"Task guide {severity}: {validationProblemMessage} Organization number could not be determined: {FieldRefUtility.FieldRefInfo(organizationNoEncoding, organizationNoRaw, "OrganizationNo")}. Organization number should be a number";
                        var detailedUserMessage = _("Missing organization number.");
                        return ConvertPartyNumbersErrorHelper(validationProblemMessage, detailedUserMessage, logMessage, throwOnError, warnings);
                    }
                    else
                    {
                        var partyReference = PartyReference.FromPartyNumber(partyNo.Value, organizationNo, PartyReference.PartyReferenceKind.OnlyPerson);
                        if (partyReference != null)
                        {
                            EsdhParty party = null;
                            // Lookup exceptions are logged at Info and then treated like a party
                            // that was not found, so they reach the caller only through the error
                            // helper.
                            try
                            {
                                party = partyReference.GetEsdhParty();
                            }
                            catch (Exception e)
                            {
                                Logger.Info("Exception message: " + e.Message);
                            }
                            if (party == null)
                            {
                                var logMessage = $"Task guide {severity}: {validationProblemMessage} Party could not be uniquely determined: PartyReference: {partyReference.ToString()}." +
                                    $" PartyNo: {partyNo.Value}. OrganizationNo: {(organizationNo.HasValue ? organizationNo.Value.ToString() : "<null>")}";
                                // The user message names the organization number only when one was
                                // parsed.
                                var detailedUserMessage = organizationNo.HasValue ?
                                    _("Could not uniquely determine party with party number {0} and organization number {1}.", partyNo.Value, organizationNo.Value) :
                                    _("Could not uniquely determine party with party number {0}.", partyNo.Value);

                                return ConvertPartyNumbersErrorHelper(validationProblemMessage, detailedUserMessage, logMessage, throwOnError, warnings);

                            }
                            return party;
                        }
                        else
                        {
                            var logMessage = $"Task guide {severity}: {validationProblemMessage} Party could not be determined. PartyReference == null." +
                                    $" PartyNo: {partyNo.Value}. OrganizationNo: {(organizationNo.HasValue ? organizationNo.Value.ToString() : "<null>")}";
                            var detailedUserMessage = organizationNo.HasValue ?
                                    _("No party with party number {0} and organization number {1}", partyNo.Value, organizationNo.Value) :
                                    _("No party with party number {0}", partyNo.Value);
                            return ConvertPartyNumbersErrorHelper(validationProblemMessage, detailedUserMessage, logMessage, throwOnError, warnings);
                        }
                    }
                }
                else return null;
            }
        }

        /// <summary>
        /// With throwOnError it logs at Error and throws a ValidationException joining both
        /// messages. Otherwise it logs at Warn, appends the same text to warnings, which must not
        /// be null, and returns null, so a soft failure and an absent party number both return null
        /// and only warnings tells them apart.
        /// </summary>
        private EsdhParty ConvertPartyNumbersErrorHelper(string validationProblemMessage, string detailedUserMessage, string logMessage, bool throwOnError, List<string> warnings)
        {
            if (throwOnError)
            {
                Logger.Error(logMessage);
                throw new PrivaVia.ErrorHandling.ValidationException(validationProblemMessage + " " + detailedUserMessage);
            }
            else
            {
                Logger.Warn(logMessage);
                warnings.Add(validationProblemMessage + " " + detailedUserMessage);
                return null;
            }
        }


        /// <summary>
        /// This provides a standard way to make the variables of a particular record directly
        /// accessible as identifiers within a task guide. For example if you have an identifier
        /// $SomeRecordList, you can use $SomeRecordList_Id instead of writing $SomeRecordList:0:Id.
        /// 
        /// Generally it is recommended that you make use of this instead of rolling your own functions
        /// to promote rows in task guides, to allow for easier navigation by people who are used to
        /// other task guides.
        /// </summary>
        protected IReadOnlyDictionary<string, object> PromoteRecordInExtendedIdentifierData(ExtensionRow row, VarCalculationEnvironment calculationEnvironment)
        {
            // A null row returns the environment's identifier data unchanged; otherwise the row's
            // fields are added as a new scope.
            return row == null ? calculationEnvironment.ExtendedIdentifierData :
                calculationEnvironment.ExtendedIdentifierData.AddScope(GetRecordFields(row, row.Name, calculationEnvironment));
        }

        private IReadOnlyDictionary<string, object> GetRecordFields(ExtensionRow record, string listName, VarCalculationEnvironment calculationEnvironment)
        {
            if (calculationEnvironment == null)
                return null;

            IdentifierDefinition identifier = calculationEnvironment.IdentifierDeclarations.GetIdentifier(listName);
            // The identifier named after the list must have a list type; its item type supplies
            // the record's field declarations.
            var recordType = ((Types.ListType)identifier.Type).ItemType as Types.RecordType;
            IReadOnlyDictionary<string, object> dataFields =
                calculationEnvironment.FieldsDataDTO.GetSimpleDataFieldsAndDisplayFields(record, listName);
            // Position is 1-based, so position 1 reads VarValues[listName][0]. ToDictionary throws
            // if two expanded vars produce the same name.
            IReadOnlyDictionary<string, object> varFields =
                calculationEnvironment.VarValues[listName][record.Position - 1].SelectMany(kvp =>
                    TransformRecFieldOrVar(kvp.Key, kvp.Value.Value, recordType)).ToDictionary(pair => pair.Item1,
                    pair => pair.Item2);
            // Returns the data fields and the expanded var fields together as one
            // BinaryStackDictionary.
            return new BinaryStackDictionary<string, object>(dataFields, varFields);
        }

        private IEnumerable<(string, object)> TransformRecFieldOrVar(string name, object value, Types.RecordType recordType)
        {
            // The original pair always comes first. Enumeration fields also yield name_title with
            // the matching item's title: Status=2 with item 2 titled "Open" gives ("Status",2) and
            // ("Status_title","Open").
            yield return (name, value);
            if (recordType.IsIdentifier(name))
            {
                IdentifierDefinition id = recordType.GetIdentifier(name);
                if (id.Type is Types.EnumerationType enumType)
                {
                    // Equals compares boxed values, so a long 2 does not match an int item value
                    // 2, and in that case no title is yielded.
                    Types.EnumerationItem enumItem =
                        enumType.Items.FirstOrDefault(i => Equals(i.Value, value));
                    if (enumItem != null)
                        yield return (name + "_title", enumItem.Title);
                }
            }
        }
        #endregion //UtilityFunctions

        /// <summary>
        /// This method is to be implemented in TaskGuideItem subclasses that need to do work after Load is called from TaskGuideInstance FromDTO.
        /// </summary>
        /// <param name="args">Optional except in times where static execution context is needed in the interface contract.</param>
        public virtual void CompleteLoad(object args)
        {

        }

        /// <summary>
        /// This method is to be implemented in TaskGuideItem subclasses that need to do work after Save is called from TaskGuideInstance FromDTO.
        /// </summary>
        /// <param name="args">Optional except in times where static execution context is needed in the interface contract.</param>
        public virtual void CompleteSave(object args)
        {

        }

        /// <summary>
        /// This method is to be implemented in TaskGuideItem subclasses that need to do work after this object is passed to guideInstanceHandler.DeleteAllofType.
        /// </summary>
        public virtual void CompleteDelete()
        {

        }
    }
}
