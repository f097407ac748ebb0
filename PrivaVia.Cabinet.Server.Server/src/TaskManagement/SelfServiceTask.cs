/*
 * Models a task-guide step that sends self-service reply links. It sends one link per data-source
 * record, or a single link when the task has no data source. The constructor builds its settings
 * from a parsed definition, and Save and Load persist them together with documents, properties and
 * four lists of button validations. LoadDynamicData fills SelfServiceData, the per-record link
 * state, from stored dynamic list rows, and SaveDynamicData writes that state back by inserting or
 * updating those rows. ExecuteTask reloads the state, then calls ExecuteTaskForOneRecord for each
 * item to create a key and URL, store the URL on the case, build documents and properties and
 * publish a SelfServiceReplyProcessStartedEvent, and finally saves and logs. DeleteReplyProcesses
 * keeps the same load-then-save order to clear links and publish deletion events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Castle;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using Newtonsoft.Json;
using Rebus.Bus;
using PrivaVia.Cabinet.Server.Server.Instance;

#pragma warning disable CS8618

namespace PrivaVia.Cabinet.Server.Server.TaskManagement;

/// <summary>
/// Rows live in TaskGuideSelfServiceTaskItem, joined to the base task row through the
/// TaskGuideTaskItem_Id column.
/// </summary>
[Relation("TaskGuideSelfServiceTaskItem", BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
public class SelfServiceTask : Task
{
    #region Database properties

    /// <summary>
    /// Sent as ProcessName in the started event and put in place of {processName} in the reply URL
    /// template.
    /// </summary>
    public string ExtensionKey { get; protected set; }

    /// <summary>
    /// Passed on unchanged as ExtraFieldNamingText in the started event.
    /// </summary>
    public string FieldNamingPrefix { get; protected set; }

    /// <summary>
    /// Set only when the definition has a Login element; falls back to the text "UNUSED" when the
    /// login names no provider.
    /// </summary>
    public string IdentityProvider { get; protected set; }

    /// <summary>
    /// Single actor value read from storage; the ActorFields getter moves it into the actor list
    /// the first time that list is read, then clears it.
    /// </summary>
    public string Actor { get; protected set; }

    /// <summary>
    /// Copied from the login actor definition and put into the DTO as stored, without localization.
    /// </summary>
    public string ActorDisplayHint { get; protected set; }

    /// <summary>
    /// Header text of the login section, null when the definition has none; PopulateDTO does not
    /// localize it.
    /// </summary>
    public string ActorHeaderText { get; protected set; }

    /// <summary>
    /// Button texts are stored raw and localized only in PopulateDTO.
    /// </summary>
    public string ExecuteButtonUnfiredText { get; protected set; }

    public string ExecuteButtonFiredText { get; protected set; }

    public string DeleteButtonText { get; protected set; }

    public string ExecuteOneButtonUnfiredText { get; protected set; }

    public string ExecuteOneButtonFiredText { get; protected set; }

    public string DeleteOneButtonText { get; protected set; }

    /// <summary>
    /// Length of the random part of reply keys; when null, GetRandomStringLength picks one of two
    /// app settings depending on whether ActorFields exists.
    /// </summary>
    public int? RandomKeyLength { get; protected set; }

    /// <summary>
    /// Holds either a whole-number literal or an expression; ExecuteTaskForOneRecord turns it into
    /// an absolute expiration date.
    /// </summary>
    [Mapping(ColumnName = "DaysToExpire")]
    public string DaysToExpireExprString { get; protected set; }

    /// <summary>
    /// Match rule paired with the single Actor value when the ActorFields getter converts that
    /// value into a list entry.
    /// </summary>
    public MatchPartyByEnum MatchPartyBy { get; protected set; }

    /// <summary>
    /// Field reference of the record title in list mode, resolved from List.RecordTitle in the
    /// constructor and handed to the DTO.
    /// </summary>
    public string RecordTitleFieldRef { get; protected set; }

    /// <summary>
    /// Stored form of ActorFields as the XML of a List&lt;ActorField&gt;; the database mapping
    /// reads and writes the ActorFields column through this property.
    /// </summary>
    [Mapping(ColumnName = "ActorFields")]
    public string ActorFieldsXml
    {
        get
        {
            // Reading ActorFields can first fold a pending Actor value into the list, so the XML
            // written here includes it.
            if (ActorFields is null)
                return null;

            // The serializer for List<ActorField> is obtained through a shared cache rather than
            // built on each call.
            var serializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(List<ActorField>));
            using StringWriter sw = new();
            serializer.Serialize(sw, ActorFields);
            return sw.ToString();
        }
        protected set
        {
            // A null column clears the list; if Actor is also set, the getter later recreates the
            // list holding that Actor alone.
            if (value is null)
                ActorFields = null;
            else
            {
                // XmlSerializer reports bad input as InvalidOperationException; it is rethrown
                // with the task title and the raw XML so the failing row can be found.
                try
                {
                    var serializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(List<ActorField>));
                    using TextReader sr = new StringReader(value);
                    ActorFields = (List<ActorField>)serializer.Deserialize(sr)!;
                }
                catch (InvalidOperationException e)
                {
                    throw new InvalidOperationException($"An ActorFields-element could not be deserilized in task '{TaskTitle}'. The xml-string is '{value}'.", e);
                }
            }
        }
    }

    /// <summary>
    /// Per-record link state for the current guide instance: one item per data-source record, or
    /// one item without a row id. It stays null until LoadDynamicData runs.
    /// </summary>
    private List<SelfServiceDataItem> SelfServiceData { get; set; }

    /// <summary>
    /// Working copy of one link's state, mapped to and from a SelfServiceDynamicListData row by the
    /// dynamic data load and save methods.
    /// </summary>
    protected class SelfServiceDataItem
    {
        /// <summary>
        /// Null for the single item of a task without a data source; SaveDynamicData maps null to
        /// the Guid.Empty key.
        /// </summary>
        public Guid? ExtensionRowId { get; set; }
        /// <summary>
        /// Reply key of the issued link; DeleteReplyProcesses publishes a deletion event only when
        /// it is non-empty.
        /// </summary>
        public string InstanceKey { get; set; }
        public string Url { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Identity key used for the single Actor and for a login actor that gives no IdentityKey of
    /// its own.
    /// </summary>
    private const string StandardActorKey = "Identity";

    private List<ActorField> _actorFields;

    private List<ActorField> ActorFields
    {
        get
        {
            // The list is created only when there is an Actor to add; with neither a stored list
            // nor an Actor the getter returns null, which GetRandomStringLength and
            // ExecuteTaskForOneRecord treat as no login.
            if (_actorFields == null && Actor != null)
                _actorFields = new List<ActorField>();

            if (Actor != null)
            {
                // Appending and then clearing Actor makes the conversion happen once per instance,
                // so repeated reads add no duplicates.
                _actorFields.Add(new ActorField(Actor, MatchPartyBy, StandardActorKey));
                Actor = null;
            }

            return _actorFields;
        }
        set => _actorFields = value;
    }

    /// <summary>
    /// Saved row by row in Save, and supplied by TaskLoadArgs in Load.
    /// </summary>
    [Mapping(Field.ObjectRelation)]
    public List<TaskDocument> Documents { get; protected set; }

    /// <summary>
    /// Saved row by row in Save, and supplied by TaskLoadArgs in Load.
    /// </summary>
    [Mapping(Field.ObjectRelation)]
    public List<SelfServiceTaskProperty> Properties { get; protected set; }

    /// <summary>
    /// The four validation lists are not mapped columns; Save writes them through
    /// SaveStateValidations, and Load picks them from the state validations by context.
    /// </summary>
    private List<StateValidation> ExecuteButtonValidations { get; set; }

    private List<StateValidation> DeleteButtonValidations { get; set; }

    private List<StateValidation> ExecuteOneButtonValidations { get; set; }

    private List<StateValidation> DeleteOneButtonValidations { get; set; }

    #endregion

    private CaseService _caseService;
    /// <summary>
    /// Services are created on first use, so a task that never needs them never builds them.
    /// </summary>
    private CaseService CaseService => _caseService ?? (_caseService = new CaseService());
    private TaskManagementService _taskManagementService;
    private TaskManagementService TaskManagementService => _taskManagementService ?? (_taskManagementService = new TaskManagementService());
    private TaskGuideFieldsService _taskGuideFieldsService;
    private TaskGuideFieldsService TaskGuideFieldsService => _taskGuideFieldsService ?? (_taskGuideFieldsService = new TaskGuideFieldsService());

    /// <summary>
    /// Leaves every list unset; Load and the column mapping fill them afterwards.
    /// </summary>
    public SelfServiceTask()
    {
    }

    /// <summary>
    /// Builds a task from its parsed definition; the cast below throws InvalidCastException for any
    /// definition type other than SelfServiceTaskDefinition.
    /// </summary>
    public SelfServiceTask(TaskConstructorArgs args) : base(args)  // IMPORTANT: TaskGuideInstance, DataRow: status, Executed and ExecutedBy are not set in this constructor!
    {
        var selfServiceTaskDefinition = (SelfServiceTaskDefinition)args.TaskDefinition;

        ExtensionKey = selfServiceTaskDefinition.Extension.Key;
        FieldNamingPrefix = selfServiceTaskDefinition.FieldNamingPrefix;

        // Without a Login element, IdentityProvider, the actor texts and ActorFields stay null,
        // and GetRandomStringLength treats the task as having no login.
        if (selfServiceTaskDefinition.Login != null)
        {
            IdentityProvider = selfServiceTaskDefinition.Login.IdentityProvider ?? "UNUSED";

            SelfServiceActorDefinition loginDefinition = selfServiceTaskDefinition.Login.Actor;
            ActorDisplayHint = loginDefinition.DisplayHint;
            ActorHeaderText = selfServiceTaskDefinition.Login.HeaderText?.Text;

            // A direct FieldName or Value becomes the first actor field; for example, Value set
            // and IdentityKey null gives one entry keyed "Identity".
            if (loginDefinition.FieldName != null || loginDefinition.Value != null)
            {
                ActorFields = new List<ActorField>();
                ActorFields.Add(new ActorField(GetFieldNameOrValue(loginDefinition), loginDefinition.MatchPartyBy, loginDefinition.IdentityKey ?? StandardActorKey));
            }
            else if (loginDefinition.Fields != null && loginDefinition.Fields.Any())
            {
                // Use ActorFields in this case since it is the only option here.
                ActorFields = new List<ActorField>();
            }

            // Extra Fields are appended after any direct actor, each with its own IdentityKey;
            // these keys become the entries of requiredIdentities when a link is issued.
            if (loginDefinition.Fields != null && loginDefinition.Fields.Any())
            {
                foreach (var field in loginDefinition.Fields)
                {
                    ActorFields.Add(new ActorField(GetFieldNameOrValue(field), field.MatchPartyBy, field.IdentityKey));
                }
            }
        }

        ExecuteButtonUnfiredText = selfServiceTaskDefinition.ExecuteButton?.UnfiredText;
        ExecuteButtonFiredText = selfServiceTaskDefinition.ExecuteButton?.FiredText;
        // Each button's validations are created with their own context value; Load splits the
        // stored validations back into the four lists by that value, so the contexts must stay
        // distinct.
        ExecuteButtonValidations = (selfServiceTaskDefinition.ExecuteButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.ExecuteButton)).ToList();
        ExecuteButtonValidations.ForEach(a => a.RegisterExternals(this));

        DeleteButtonText = selfServiceTaskDefinition.DeleteButton?.Text;
        DeleteButtonValidations = (selfServiceTaskDefinition.DeleteButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.DeleteSelfServiceButton)).ToList();
        DeleteButtonValidations.ForEach(a => a.RegisterExternals(this));

        // The per-record buttons come from the List element; a definition without it yields null
        // texts and empty validation lists.
        ExecuteOneButtonUnfiredText = selfServiceTaskDefinition.List?.ExecuteOneButton?.UnfiredText;
        ExecuteOneButtonFiredText = selfServiceTaskDefinition.List?.ExecuteOneButton?.FiredText;
        ExecuteOneButtonValidations = (selfServiceTaskDefinition.List?.ExecuteOneButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.ExecuteOneButton)).ToList();
        ExecuteOneButtonValidations.ForEach(a => a.RegisterExternals(this));

        DeleteOneButtonText = selfServiceTaskDefinition.List?.DeleteOneButton?.Text;
        DeleteOneButtonValidations = (selfServiceTaskDefinition.List?.DeleteOneButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.DeleteOneSelfServiceButton)).ToList();
        DeleteOneButtonValidations.ForEach(a => a.RegisterExternals(this));

        RandomKeyLength = selfServiceTaskDefinition.RandomKeyLength;
        DaysToExpireExprString = selfServiceTaskDefinition.DaysToExpire;

        // Each document definition becomes a TaskDocument and is registered with this task, as
        // Load does for stored ones.
        Documents = selfServiceTaskDefinition.Documents.Select(d => new TaskDocument(d.DataField, d.Title, d.TemplateExternalId, d.ItemKey, d.Name, d.ShowPDF)).ToList();
        Documents.ForEach(doc => doc.RegisterExternals(this));

        // One namer is shared by every property transformation below.
        VarNamer varNamer = VarNamer.CreateCachingVarNamer();

        // A missing Properties element yields an empty list, so later loops over Properties need
        // no null check.
        if (selfServiceTaskDefinition?.Properties is null)
        {
            Properties = new List<SelfServiceTaskProperty>();
        }
        else
        {
            // Simple properties resolve expressions against the guide's global variable names;
            // list properties also see the variables of their own record.
            var globalNarNames = GlobalVarNames(args);

            // Simple properties come first in the resulting list and list properties follow.
            Properties = selfServiceTaskDefinition.Properties.SimpleProperties.DefaultEmpty().Select(f => TransformSimpleProperty(f, varNamer, globalNarNames))
                .Concat(selfServiceTaskDefinition.Properties.ListProperties.DefaultEmpty().Select(f => TransformListProperty(f, varNamer, ListTypeVarNames(f, globalNarNames, args))))
                .ToList();
        }

        // GetFieldNameOrValue gets null when the definition has no List element.
        RecordTitleFieldRef = GetFieldNameOrValue(selfServiceTaskDefinition.List?.RecordTitle);
    }

    /// <summary>
    /// Collects the guide-level variable names into a HashSet, so duplicate names collapse into
    /// one.
    /// </summary>
    private static IReadOnlyCollection<string> GlobalVarNames(TaskConstructorArgs args)
    {
        return args.TaskGuideDefinition.NamedVars.Select(var => var.Name).ToHashSet();
    }

    /// <summary>
    /// Finds the record type behind a list type name; if the guide defines that record, returns its
    /// variable names joined with the globals, otherwise the globals alone.
    /// </summary>
    private static IReadOnlyCollection<string> ListTypeVarNames(SelfServiceTaskListPropertyDefinition prop, IReadOnlyCollection<string> globalVarNames, TaskConstructorArgs args)
    {
        RecordTypeDefinition recordType = args.InfoFields.GetRecordTypeFromListTypeName(prop.Type, true);
        RecordDefinition recordDefinition = args.TaskGuideDefinition.FindRecord(recordType);

        if (recordDefinition is not null)
        {
            return recordDefinition.NamedVars.Select(v => v.Name).Concat(globalVarNames).ToHashSet();
        }

        return globalVarNames;
    }

    /// <summary>
    /// Turns a definition into a stored property whose Expr holds the variable name the namer gives
    /// for the expression, resolved against varNames, and registers it with this task.
    /// </summary>
    private SelfServiceTaskProperty TransformSimpleProperty(SelfServiceTaskPropertyDefinition f, VarNamer varNamer, IReadOnlyCollection<string> varNames)
    {
        SelfServiceTaskProperty res = new SelfServiceTaskProperty(f.PropertyName, varNamer.GetVarNameFromString(f.Expr, varNames), f.Type);
        res.RegisterExternals(this);
        return res;
    }

    /// <summary>
    /// Same conversion for a property inside a list record, but without RegisterExternals; these
    /// objects are reached only through the parent's RecordProperties.
    /// </summary>
    private SelfServiceTaskRecordProperty TransformRecordProperty(SelfServiceTaskPropertyDefinition f, VarNamer varNamer, IReadOnlyCollection<string> varNames)
    {
        SelfServiceTaskRecordProperty res = new SelfServiceTaskRecordProperty(f.PropertyName, varNamer.GetVarNameFromString(f.Expr, varNames), f.Type);
        return res;
    }

    /// <summary>
    /// A list property is a simple property plus its record properties; all of them resolve against
    /// the same name set, which includes the record's variables.
    /// </summary>
    private SelfServiceTaskProperty TransformListProperty(SelfServiceTaskListPropertyDefinition f, VarNamer varNamer, IReadOnlyCollection<string> varNames)
    {
        SelfServiceTaskProperty res = TransformSimpleProperty(f, varNamer, varNames);
        res.RecordProperties = f.RecordProperties.Select(fr => TransformRecordProperty(fr, varNamer, varNames)).ToList();
        return res;
    }

    /// <summary>
    /// Saves the base row first so the child rows can take its keys, then each document and
    /// property after registering its foreign keys, then the four validation lists.
    /// </summary>
    public override void Save(TaskGuideItem.SaveArgs args)
    {
        base.Save(args);
        TaskDocumentHandler tdh = new TaskDocumentHandler();
        foreach (TaskDocument doc in Documents)
        {
            doc.RegisterForeignKeys();
            tdh.Save(doc);
        }

        SelfServiceTaskPropertyHandler propHandler = new SelfServiceTaskPropertyHandler();
        foreach (SelfServiceTaskProperty prop in Properties)
        {
            prop.RegisterForeignKeys();
            propHandler.Save(prop);
        }

        // Task-wide buttons save with no record type; the per-record buttons save with the data
        // source's record type, which is null when there is no data source.
        SaveStateValidations(ExecuteButtonValidations, null, args.StateValidators);
        SaveStateValidations(DeleteButtonValidations, null, args.StateValidators);
        SaveStateValidations(ExecuteOneButtonValidations, DataSource?.RecordType, args.StateValidators);
        SaveStateValidations(DeleteOneButtonValidations, DataSource?.RecordType, args.StateValidators);
    }

    /// <summary>
    /// Restores the related lists from the load arguments after the base load.
    /// </summary>
    public override void Load(TaskLoadArgs args)
    {
        base.Load(args);

        // Documents and properties are re-registered with this instance, as the constructor does
        // for new ones.
        Documents = args.Documents;
        Documents.ForEach(r => r.RegisterExternals(this));

        Properties = args.SelfServiceProperties;
        Properties.ForEach(f => f.RegisterExternals(this));

        // The stored validations arrive as one list and are split by context into the four button
        // lists; a validation with any other context is left out.
        ExecuteButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.ExecuteButton).ToList();
        DeleteButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.DeleteSelfServiceButton).ToList();
        ExecuteOneButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.ExecuteOneButton).ToList();
        DeleteOneButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.DeleteOneSelfServiceButton).ToList();
    }

    /// <summary>
    /// Returns an empty DTO tagged "SelfService"; PopulateDTO fills it afterwards.
    /// </summary>
    public override TaskDTO CreateDTO()
    {
        return new SelfServiceTaskDTO
        {
            TaskTypeName = "SelfService"
        };
    }

    /// <summary>
    /// Expects item to be the SelfServiceTaskDTO from CreateDTO and SelfServiceData to be loaded,
    /// because GetDynamicDataDTOs reads it.
    /// </summary>
    public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
    {
        base.PopulateDTO(item, args);
        SelfServiceTaskDTO selfServiceItem = (SelfServiceTaskDTO)item;

        // ActorFields goes through the getter, so a pending Actor is folded in before it is sent.
        selfServiceItem.ActorFields = ActorFields;
        selfServiceItem.ActorDisplayHint = ActorDisplayHint;
        selfServiceItem.ActorHeaderText = ActorHeaderText;
        // Only the button texts are localized for the DTO; validations are converted one by one
        // with CreateDTO.
        selfServiceItem.ExecuteButtonUnfiredText = LocalizeForPopulateDTO(ExecuteButtonUnfiredText, args);
        selfServiceItem.ExecuteButtonFiredText = LocalizeForPopulateDTO(ExecuteButtonFiredText, args);
        selfServiceItem.ExecuteButtonValidations = ExecuteButtonValidations.Select(v => v.CreateDTO()).ToList();
        selfServiceItem.DeleteButtonText = LocalizeForPopulateDTO(DeleteButtonText, args);
        selfServiceItem.DeleteButtonValidations = DeleteButtonValidations.Select(v => v.CreateDTO()).ToList();
        selfServiceItem.ExecuteOneButtonUnfiredText = LocalizeForPopulateDTO(ExecuteOneButtonUnfiredText, args);
        selfServiceItem.ExecuteOneButtonFiredText = LocalizeForPopulateDTO(ExecuteOneButtonFiredText, args);
        selfServiceItem.ExecuteOneButtonValidations = ExecuteOneButtonValidations.Select(v => v.CreateDTO()).ToList();
        selfServiceItem.DeleteOneButtonText = LocalizeForPopulateDTO(DeleteOneButtonText, args);
        selfServiceItem.DeleteOneButtonValidations = DeleteOneButtonValidations.Select(v => v.CreateDTO()).ToList();
        selfServiceItem.RecordTitleFieldRef = RecordTitleFieldRef;
        selfServiceItem.DynamicData = GetDynamicDataDTOs();

        // Documents are converted with the guide instance's case and id; the extension record DTO
        // is wrapped in a Lazy, so it is read only if the conversion uses it.
        selfServiceItem.TaskDocuments = TaskGuideDocumentUtility.TaskDocumentsToDTO(args.GuideInstance.CaseNodeId, args.GuideInstance.Id, Documents, this, args.InfoFields, args.LazyVarCalculationEnvironment, new Lazy<ExtensionRecordDTO>(() => args.ExtensionRecordDTO));
    }

    /// <summary>
    /// Converts the loaded link state to DTOs in item order; a null SelfServiceData makes Select
    /// throw.
    /// </summary>
    public List<SelfServiceDynamicListDataDTO> GetDynamicDataDTOs()
    {
        return SelfServiceData.Select(d => CreateSelfServiceDynamicListDataDTO(d)).ToList();
    }

    /// <summary>
    /// Maps one link item to its DTO; InstanceKey is left out, and a null item maps to null.
    /// </summary>
    private SelfServiceDynamicListDataDTO CreateSelfServiceDynamicListDataDTO(SelfServiceDataItem item)
    {
        if (item == null)
            return null;

        return new SelfServiceDynamicListDataDTO()
        {
            ExtensionRow_Id = item.ExtensionRowId,
            Url = item.Url,
            ExpirationDate = item.ExpirationDate,
            ErrorMessage = item.ErrorMessage
        };
    }

    /// <summary>
    /// Rebuilds SelfServiceData from the loaded dynamic list rows. With a data source there is one
    /// item per record, and a record without a stored row gets an item whose key, URL and date are
    /// null. Without a data source there is exactly one item, keyed by Guid.Empty.
    /// </summary>
    protected override void LoadDynamicData(LoadDynamicDataArgs args)
    {
        base.LoadDynamicData(args);

        // Fills TaskDynamicListData with the typed rows that the lookup below reads by record id.
        LoadDynamicListData<SelfServiceDynamicListData>(args);

        // Guid.Empty stands for the single non-repeating item; an empty DataSourceList gives no
        // items at all, which ExecuteTask treats as nothing to send.
        var recordGuids = HasDataSource
            ? DataSourceList.Select(record => record.Id).ToList()
            : new List<Guid> { Guid.Empty };

        // For non-repeating, we still need to save status while the other are list-dependent.
        SelfServiceData = new List<SelfServiceDataItem>();
        foreach (Guid key in recordGuids)
        {
            // A row of another dynamic list type under the same key is treated as missing.
            SelfServiceDynamicListData dynListData = TaskDynamicListData.TryGetValue(key, out TaskDynamicListData rd) ? rd as SelfServiceDynamicListData : null;

            SelfServiceData.Add(new SelfServiceDataItem
            {
                ExtensionRowId = key == Guid.Empty ? (Guid?)null : key,
                InstanceKey = dynListData?.InstanceKey,
                Url = dynListData?.Url,
                ExpirationDate = dynListData?.ExpirationDate,
                ErrorMessage = dynListData?.ErrorMessage
            });
        }
    }

    /// <summary>
    /// Writes each item back to its dynamic list row. It returns right after the base call when
    /// LoadDynamicData has not run.
    /// </summary>
    protected override void SaveDynamicData(TaskGuideInstance taskGuideInstance)
    {
        base.SaveDynamicData(taskGuideInstance);
        if (SelfServiceData == null)
            return;

        foreach (var selfServiceDataItem in SelfServiceData)
        {
            Guid? recordGuid = selfServiceDataItem.ExtensionRowId;
            TaskDynamicListData td = null;
            // A null ExtensionRowId maps to Guid.Empty, the same key LoadDynamicData uses for the
            // non-repeating item.
            var existing = TaskDynamicListData.TryGetValue(recordGuid ?? Guid.Empty, out td) ? td as SelfServiceDynamicListData : null;
            if (existing == null)
            {
                // INSERT
                existing = new SelfServiceDynamicListData(taskGuideInstance.Id, ItemKey, recordGuid, selfServiceDataItem.ErrorMessage, selfServiceDataItem.InstanceKey, selfServiceDataItem.Url, selfServiceDataItem.ExpirationDate);
                // New rows are saved and then read back by id, so TaskDynamicListData holds the
                // stored row and a later save in the same run updates it instead of inserting
                // again.
                long id = TaskDynamicListDataHandler.Save(existing);
                TaskDynamicListData[recordGuid ?? Guid.Empty] = TaskDynamicListDataHandler.Get(id, null, typeof(SelfServiceDynamicListData));
            }
            else
            {
                // UPDATE
                existing.InstanceKey = selfServiceDataItem.InstanceKey;
                // Existing rows are overwritten with the item's values, including nulls, which is
                // how DeleteReplyProcesses clears a link.
                existing.Url = selfServiceDataItem.Url;
                existing.ExpirationDate = selfServiceDataItem.ExpirationDate;
                existing.ErrorMessage = selfServiceDataItem.ErrorMessage;
                TaskDynamicListDataHandler.Update(existing);
            }
        }
    }

    /// <summary>
    /// Issues reply links for every item, or for one record when Action is ExecuteOne, then saves
    /// the link state and writes one action log entry.
    /// </summary>
    public override ExecuteTaskResult ExecuteTask(ExecuteTaskArgs args, TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
    {
        // Identifier declarations are wrapped lazily, so they are only touched when
        // PrepareProperties parses a type.
        Lazy<IIdentifierDeclarations> lazyIdentifierDeclarations = new Lazy<IIdentifierDeclarations>(() => lazyVarCalculationEnvironment.Value.IdentifierDeclarations);

        ExecuteSelfServiceTaskResult taskResult = null;
        // Plain ExecuteTaskArgs are wrapped, so Action and RecordGuid can be read the same way in
        // both cases.
        ExecuteSelfServiceTaskArgs selfServiceTaskArgs = args as ExecuteSelfServiceTaskArgs ?? new ExecuteSelfServiceTaskArgs(args);

        // Since we may load and save repeatedly we must keep task status synced with DB in order not to overwrite our own status changes. Particularly important because of TaskGuideUpdate.
        var dynamicListData = new TaskDynamicListDataHandler().LoadDynamicListData<SelfServiceDynamicListData>(taskGuideInstance.Id, ItemKey);
        LoadDynamicData(new LoadDynamicDataArgs(taskGuideInstance, infoFields, lazyVarCalculationEnvironment, null, dynamicListData));

        // No items means a data source with no records; the task succeeds without publishing,
        // saving or logging.
        if (!SelfServiceData.Any())
        {
            taskResult = new ExecuteSelfServiceTaskResult()
            {
                Status = ExecuteTaskResult.StatusType.Ok,
                SelfServiceData = new List<SelfServiceDynamicListDataDTO>(),
                TaskGuideInstanceId = taskGuideInstance.Id,
                ItemKey = ItemKey,
                TransactionalTaskExecution = true
            };
        }
        else
        {
            // Case merge data and the case number are computed once and shared by every record;
            // SaveUrlFieldOnCase writes each new URL into that same merge table.
            var caseMergeData = GetMergeData(taskGuideInstance.CaseNodeId, infoFields);

            var caseNumber = GetCaseNumber(taskGuideInstance.CaseNodeId);

            // Name of the built-in field that receives the link; for example, ItemKey "Step3"
            // gives "TaskGuide_Step3_Url".
            string builtinUrlFieldName = $"TaskGuide_{ItemKey}_Url";

            // saveVariables is true only when that field is declared, as a member of the data
            // source's record type or, when no record type resolves, as a case field.
            var recordType = infoFields.GetRecordTypeFromRecordName(DataSource?.RecordType, false);
            bool saveVariables = recordType is not null
                ? recordType.Members.Exists(f => f.Name == builtinUrlFieldName)
                : infoFields.Fields.Exists(f => f.Name == builtinUrlFieldName);

            // Issues a link for one record only; an Ok result is reported as PartialOk.
            if (selfServiceTaskArgs.Action == ExecuteSelfServiceActions.ExecuteOne)
            {
                // Both lookups use the requested RecordGuid and give null when it matches nothing.
                var record = DataSourceList.FirstOrDefault(r => r.Id == selfServiceTaskArgs.RecordGuid);
                var selfServiceData = SelfServiceData.FirstOrDefault(md => md.ExtensionRowId == selfServiceTaskArgs.RecordGuid);

                taskResult = ExecuteTaskForOneRecord(taskGuideInstance, selfServiceData, caseNumber, builtinUrlFieldName, saveVariables, record, caseMergeData, lazyVarCalculationEnvironment, lazyIdentifierDeclarations);
                if ((taskResult?.Status ?? ExecuteTaskResult.StatusType.Invalid) == ExecuteTaskResult.StatusType.Ok)
                    taskResult.Status = ExecuteTaskResult.StatusType.PartialOk;
            }
            else
            {
                var executeWarnings = new List<string>();

                // Every item gets a fresh key and URL in place of any earlier link state of that
                // item; warnings from all records are gathered into the final result.
                foreach (var selfServiceDataItem in SelfServiceData)
                {
                    // The non-repeating item has no row id, so it runs with a null record.
                    var record = !selfServiceDataItem.ExtensionRowId.HasValue ? null : DataSourceList.FirstOrDefault(r => r.Id == selfServiceDataItem.ExtensionRowId);

                    taskResult = ExecuteTaskForOneRecord(taskGuideInstance, selfServiceDataItem, caseNumber, builtinUrlFieldName, saveVariables, record, caseMergeData, lazyVarCalculationEnvironment, lazyIdentifierDeclarations);

                    if (taskResult.ExecuteWarnings != null && taskResult.ExecuteWarnings.Count > 0)
                        executeWarnings.AddRange(taskResult.ExecuteWarnings);

                    // A Failed result stops the loop with a ValidationException before
                    // SaveDynamicData, so this call saves none of the link state changed in
                    // memory.
                    if (taskResult.Status == ExecuteTaskResult.StatusType.Failed)
                    {
                        throw new ValidationException(taskResult.AdditionalInfo);
                    }
                }

                if (taskResult is not null)
                {
                    // The last record's result is the one returned, carrying the combined
                    // warnings.
                    taskResult.ExecuteWarnings = executeWarnings;
                }
            }

            // Persists the keys, URLs and dates that ExecuteTaskForOneRecord set on the items.
            SaveDynamicData(taskGuideInstance);

            if (taskResult == null)
                taskResult = new ExecuteSelfServiceTaskResult()
                {
                    Status = ExecuteTaskResult.StatusType.Ok,
                    TaskGuideInstanceId = taskGuideInstance.Id,
                    ItemKey = ItemKey,
                    TransactionalTaskExecution = true
                };

            // The result lists link state for all items, not only for the one just executed.
            taskResult.SelfServiceData = SelfServiceData.Select(ssdi => CreateSelfServiceDynamicListDataDTO(ssdi)).ToList();

            taskResult.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, ItemKey, null);

            Guid? recordGuid = null;
            string serializedCompletionStatusObject;
            // Single-link log text for ExecuteOne or for a task without a data source, using the
            // first item's URL; otherwise the text carries the number of items.
            if (selfServiceTaskArgs.Action == ExecuteSelfServiceActions.ExecuteOne || DataSource == null)
            {
                var urlString = taskResult.SelfServiceData.FirstOrDefault()?.Url;
                recordGuid = selfServiceTaskArgs.RecordGuid;
                serializedCompletionStatusObject = TaskGuideUtility.Serialize("Link sent for initialization '{0}'", taskGuideInstance.TaskGuideKey, urlString);
            }
            else
            {
                var numSends = taskResult?.SelfServiceData?.Count ?? 0;
                serializedCompletionStatusObject = TaskGuideUtility.Serialize("{0} links are sent for initialization.", taskGuideInstance.TaskGuideKey, numSends.ToString());
            }
            var handler = new TaskActionLogEntryHandler();
            // Logged with the current time and user; recordGuid stays null for a full run over all
            // records.
            var actionLogEntry = new TaskActionLogEntry(taskGuideInstance.Id, ItemKey, DateTime.Now, true, serializedCompletionStatusObject, CurrentUserInfo, null, recordGuid, false, TaskGuideLogType.SpecialTransition, false, null);
            handler.Save(actionLogEntry);
        }

        return taskResult;
    }

    /// <summary>
    /// Issues one link. It resolves identities, creates the key and URL, saves the URL field,
    /// builds documents and properties, works out the expiration date, publishes the start event
    /// and records the key, URL and date on the given item. record is null for the non-repeating
    /// item.
    /// </summary>
    private ExecuteSelfServiceTaskResult ExecuteTaskForOneRecord(TaskGuideInstance taskGuideInstance, SelfServiceDataItem selfServiceData, string caseNumber,  string builtinUrlFieldName, bool saveVariables, ExtensionRow record, Hashtable caseMergeData, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, Lazy<IIdentifierDeclarations> lazyIdentifierDeclarations)
    {
       // Values are scoped to the record by its Position minus one, so Position 3 gives index 2
       // and no record gives -1; both wrappers compute only on first use.
       var promotedCalculationEnvironment = new Lazy<IReadOnlyDictionary<string, object>>(() => lazyVarCalculationEnvironment.Value.GetPromotedCalculationEnvironment(record?.Name, (record?.Position ?? 0) - 1, false));
       var promotedIdentifierData = new Lazy<IReadOnlyDictionary<string, object>>(() => PromoteRecordInExtendedIdentifierData(record, lazyVarCalculationEnvironment.Value));

        // Identity identification      
        Dictionary<string, string> requiredIdentities = null;
        // Each actor field's value is merged against the record-scoped values and identifier data;
        // a duplicate IdentityKey makes Dictionary.Add throw ArgumentException.
        if (ActorFields != null && ActorFields.Any())
        {
            var combinedDictionary = new BinaryStackDictionary<string, object>(promotedCalculationEnvironment.Value, promotedIdentifierData.Value);
            requiredIdentities = new Dictionary<string, string>();
            foreach (var actorField in ActorFields)
            {
                var value = FieldRefUtility.GetMergedValue(actorField.Value, combinedDictionary);
                requiredIdentities.Add(actorField.IdentityKey, value);
            }
        }

        // Url handling
        var randomString = CreateNewInstanceKey();
        // Each call draws a new key, so running again for a record replaces its earlier link.
        var url = CreateNewUrl(randomString);
        // Written before the event is built, so the MergeValues sent already contain the new link
        // under its case-field key.
        SaveUrlFieldOnCase(url, builtinUrlFieldName, record?.Id, saveVariables, taskGuideInstance, caseMergeData);

        //Prepare Documents
        List<SelfServiceReplyProcessStartedEvent.DocumentSet> documents = PrepareDocuments(record?.Id, taskGuideInstance, promotedCalculationEnvironment);

        //Prepare Properties
        List<SelfServiceReplyProcessStartedEvent.Property> properties = PrepareProperties(promotedCalculationEnvironment, lazyIdentifierDeclarations);

        // ExpirationDate in absolute time
        DateTime? expirationDate = null;
        // With no DaysToExpire setting the link gets no expiration date.
        if (DaysToExpireExprString != null)
        {
            object daysObject;
            // A whole-number literal is used directly; anything else is treated as an expression
            // and looked up in the record-scoped values under the name VarNamer gives it.
            if (long.TryParse(DaysToExpireExprString, out var daysLit))
            {
                daysObject = daysLit;
            }
            else
            {
                var environment = promotedCalculationEnvironment.Value;
                var varName = VarNamer.GetVarNameFromString(DaysToExpireExprString, environment);
                if (!environment.TryGetValue(varName, out daysObject))
                {
                    // A name missing from the values is logged as an error and the link is issued
                    // anyway, without an expiration date.
                    Logger.Error($"Evaluation error when determining SelfService.DaysToExpire for SelfService task '{Title}' for casenodeid={taskGuideInstance.CaseNodeId}. The generated link will have no expiration date. Expr was:\n" + DaysToExpireExprString);
                    daysObject = null;
                }
            }

            Logger.Debug($"SelfService.DaysToExpire for casenodeid={taskGuideInstance.CaseNodeId} evaluated to {daysObject ?? "<null>"}.");
            
            // Only a positive long produces a date; zero, negatives and values of other types,
            // other numeric types included, leave it null. For example, 3 days counted from
            // midnight of day D gives midnight of D+4 minus one second, that is D+3 at 23:59:59
            // local time.
            if (daysObject is long inputDays && inputDays > 0)
            {
                var startOfTomorrow = DateTime.Today.AddDays(inputDays + 1);
                expirationDate = startOfTomorrow.AddSeconds(-1);
            }
            else
            {
                Logger.Debug($"SelfService.DaysToExpire for casenodeid={taskGuideInstance.CaseNodeId} did not evaluate to a positive integer. As such no expiration date is set.");
                expirationDate = null;
            }
        }

        // Publish message for Self-Service-Server
        var selfServiceReplyProcessStartedEvent = new SelfServiceReplyProcessStartedEvent
        {
            CaseNumber = caseNumber,
            Identity = requiredIdentities?.FirstOrDefault().Value,
            RequiredIdentities = requiredIdentities,
            MergeValues = caseMergeData,
            ProcessName = ExtensionKey,
            ReplyKey = randomString,
            ReplyUrl = url,
            ExtraFieldNamingText = FieldNamingPrefix,
            ExpirationDate = expirationDate,
            Documents = documents,
            Properties = properties,
            CaseNodeId = taskGuideInstance.CaseNodeId,
            TaskGuideInstanceId = taskGuideInstance.Id,
            ItemKey = ItemKey,
            RecordGuid = record?.Id,
            RecordType = DataSource?.RecordType,
            IssuingUserId = CurrentUserInfo.StaffId,
            TaskGuideKey = taskGuideInstance.TaskGuideKey
        };

        // Published synchronously before the item is updated, so an exception from Publish leaves
        // the item's key, URL and date as they were.
        var bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();
        bus.Advanced.SyncBus.Publish(selfServiceReplyProcessStartedEvent);


        // Build and return result
        selfServiceData.InstanceKey = randomString;
        selfServiceData.Url = url;
        selfServiceData.ExpirationDate = expirationDate;

        // Reports Ok whenever it returns; failures from the calls above reach the caller as
        // exceptions.
        return new ExecuteSelfServiceTaskResult
        {
            Status = ExecuteTaskResult.StatusType.Ok,
            TaskGuideInstanceId = taskGuideInstance.Id,
            ItemKey = ItemKey,
            TransactionalTaskExecution = true,
        };
    }

    /// <summary>
    /// Withdraws issued links for all items, or only for the record named in args when Action is
    /// DeleteOne, then saves the cleared state.
    /// </summary>
    public void DeleteReplyProcesses(DeleteReplyProcessArgs args, TaskGuideInstance taskGuideInstance)
    {
        var infoFields = TaskGuideFieldsService.GetInfoFieldsFromTaskGuideId(taskGuideInstance.TaskGuideId);

        // The calculation environment is built lazily; LoadDynamicData receives it as it is.
        var varEnv = TaskManagementService.GetLazyVarCalculationEnvironment(
            taskGuideInstance, infoFields);

        // Rows are reloaded from the database first, so the keys cleared here are the ones
        // currently stored.
        var dynamicListData = new TaskDynamicListDataHandler().LoadDynamicListData<SelfServiceDynamicListData>(taskGuideInstance.Id, ItemKey);

        LoadDynamicData(
            new LoadDynamicDataArgs(taskGuideInstance, infoFields, varEnv, null, dynamicListData));

        var caseNumber = GetCaseNumber(taskGuideInstance.CaseNodeId);
        string builtinUrlFieldName = $"TaskGuide_{ItemKey}_Url";
        var recordType = infoFields.GetRecordTypeFromRecordName(DataSource?.RecordType, false);
        bool saveVariables = recordType is not null
            ? recordType.Members.Exists(f => f.Name == builtinUrlFieldName)
            : infoFields.Fields.Exists(f => f.Name == builtinUrlFieldName);

        var bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();
        foreach (var selfServiceDataItem in SelfServiceData)
        {
            // In DeleteOne mode every other item is skipped and keeps its link.
            if (args.Action == DeleteReplyProcessActions.DeleteOne
                && args.RecordGuid != selfServiceDataItem.ExtensionRowId)
            {
                continue;
            }

            var instanceKey = selfServiceDataItem.InstanceKey;
            // Record items are always cleared, so their URL field is reset even without a key; the
            // non-repeating item is cleared only when it holds a key.
            if (selfServiceDataItem.ExtensionRowId.HasValue || !string.IsNullOrEmpty(instanceKey))
            {
                selfServiceDataItem.InstanceKey = null;
                selfServiceDataItem.Url = null;
                selfServiceDataItem.ExpirationDate = null;

                // The URL field is reset to null; no merge data is passed because no event carries
                // it here.
                SaveUrlFieldOnCase(null, $"TaskGuide_{ItemKey}_Url", selfServiceDataItem.ExtensionRowId, saveVariables, taskGuideInstance, null);

                // The deletion event is sent only for a real key, so items that never had a link
                // publish nothing.
                if (!string.IsNullOrEmpty(instanceKey))
                    bus.Advanced.SyncBus.Publish(new SelfServiceReplyProcessDeletedEvent {ReplyKey = instanceKey});
            }
        }

        // Writes the cleared keys, URLs and dates to the dynamic list rows.
        SaveDynamicData(taskGuideInstance);
    }

    /// <summary>
    /// RandomKeyLength wins when set; otherwise ActorFields decides between the login and no-login
    /// sizes from app settings.
    /// </summary>
    private int GetRandomStringLength()
    {
        return RandomKeyLength ?? (ActorFields == null ? TaskManagementAppSettings.SelfServiceReplyKeyRandomSizeWithNoLogin : TaskManagementAppSettings.SelfServiceReplyKeyRandomSizeWithLogin);
    }

    /// <summary>
    /// Joins a random part and a database sequence number around an "X"; for example, random
    /// "K7PM3RQA" and sequence 42 give "K7PM3RQAX42". The random part uses only letters and digits
    /// that are easy to tell apart.
    /// </summary>
    private string CreateNewInstanceKey()
    {
        // The number is allocated from the named database sequence on every call, so two keys
        // never share it.
        long sequenceNumber = DbSequenceHandler.AllocateWithCreateSequenceNumber(0, "TaskGuideSelfServiceCounter");

        string randomString = PrivaVia.StringUtility.Utility.GetRandomStringWithEasyToDistinguishLettersAndDigitsOnly(GetRandomStringLength());
        string newInstance = $"{randomString}X{sequenceNumber}";
        return newInstance;
    }

    /// <summary>
    /// Fills {processName} and {replyKey} in the configured template; a result over 255 characters
    /// raises a ValidationException that names the URL.
    /// </summary>
    private string CreateNewUrl(string instance)
    {
        string urlTemplate = TaskManagementAppSettings.SelfServiceReplyProcessUrlTemplate;
        string newInstance = urlTemplate.Replace("{processName}", ExtensionKey).Replace("{replyKey}", instance);

        if (newInstance.Length > 255)
            throw new ValidationException(_("The generated self service reply url is too long:\n{0}.\nPlease contact the system administrator.", newInstance));

        return newInstance;
    }

    /// <summary>
    /// Returns the case number of one case, or null when the service gives no entry for it.
    /// </summary>
    private string GetCaseNumber(long caseNodeId)
    {
        Dictionary<long, string> caseNumbers = CaseService.GetCaseNumbers(new List<long> {caseNodeId});
        if (caseNumbers != null && caseNumbers.ContainsKey(caseNodeId))
            return caseNumbers[caseNodeId];

        return null;
    }

    /// <summary>
    /// Reads the case and extracts its merge data, then turns its dates into text for the event.
    /// </summary>
    private Hashtable GetMergeData(long caseNodeId, InfoFieldsDefinition infoFields)
    {
        F2Case c = CaseService.Read(caseNodeId, false, false);

        var mergeData = new CaseMergeDataExtractor().ExtractCaseData(c, false, false, false, false, infoFields);
       
        return MergeDataDatesToString(mergeData);
    }

    /// <summary>
    /// Copies the table into a new one, so the input is left unchanged.
    /// </summary>
    private Hashtable MergeDataDatesToString(Hashtable mergeData)
    {
        Hashtable mergeDateWithStrings = new Hashtable();

        foreach (var key in mergeData.Keys)
        {
            var dataValue = mergeData[key];
            // DateTime.ToString uses the current culture, so the text sent depends on the server's
            // culture settings.
            if (dataValue is DateTime)
                dataValue = dataValue.ToString();
            else if (dataValue is List<Hashtable> lst)
            {
                // Nested lists of tables are converted recursively, so dates inside list rows
                // become text too.
                var convertedList = new List<Hashtable>();
                foreach (Hashtable ht in lst)
                    convertedList.Add(MergeDataDatesToString(ht));
                dataValue = convertedList;
            }

            mergeDateWithStrings[key] = dataValue;
        }


        return mergeDateWithStrings;
    }

    /// <summary>
    /// Builds the task's documents for one record inside a new dossier and returns them grouped in
    /// sets for the event; with no documents it creates no dossier and returns an empty list.
    /// </summary>
    private List<SelfServiceReplyProcessStartedEvent.DocumentSet> PrepareDocuments(Guid? recordGuid, TaskGuideInstance taskGuideInstance, Lazy<IReadOnlyDictionary<string, object>> lazyPromotedCalculationEnvironment)
    {
        var caseNodeId = taskGuideInstance.CaseNodeId;
        var documentSets = new List<SelfServiceReplyProcessStartedEvent.DocumentSet>();

        if (Documents.Count > 0)
        {
            //Create ShadowDossier
            var handler = new F2DossierHandler();
            // The dossier is created on the case first, because the documents are added to it by
            // node id.
            var shadowDossier = handler.CreateNewEmptyDossier(new NewEmptyDossierArgs
            {
                CaseNodeId = caseNodeId, Title = _("Self-service shadow dossier")
            });

            List<Hashtable> documentSetResults;
            // documentSetResults is filled as an out value and later feeds the dossier's front
            // page.
            foreach (var documentResult in TaskGuideDocumentUtility.CreateDocumentsAndAddToDossier(recordGuid, taskGuideInstance, lazyPromotedCalculationEnvironment, shadowDossier.NodeId, this.Documents, out documentSetResults))
            {
                documentSets.Add(new SelfServiceReplyProcessStartedEvent.DocumentSet
                {
                    Title = documentResult.Title,
                    Name = documentResult.DocumentResult.Name,
                    ListLength = documentResult.DocumentResult.ListLength,
                    Documents = documentResult.DocumentResult.Documents.Select(d => new SelfServiceReplyProcessStartedEvent.Document {Title = d.Title, NodeId = d.NodeId, ShowPDF = d.ShowPDF, ListIndex = d.ListIndex}).ToList()
                });
            }

            //Close ShadowDossier
            var rd = new Hashtable {{"documents", documentSetResults}};
            // The front page is rendered from the SelfService template directory with the document
            // set results under the key "documents".
            var content = HtmlMerge.Merge("content", rd, "ReplyShadowDossierTemplate", "FrontPage", F2HtmlTemplateHandler.SelfServiceTemplateDir);

            // Content is set, then the dossier is marked as sent, read again and closed, in that
            // order.
            handler.UpdateDossierTitleAndContent(shadowDossier, shadowDossier.Title, content, CurrentUserInfo, false, false, false);
            handler.MarkDossierAsSent(shadowDossier.NodeId);
            // Read again so CloseDossier gets the dossier as stored after the content update and
            // the sent mark.
            shadowDossier = handler.Read(shadowDossier.NodeId, true);
            handler.CloseDossier(shadowDossier);
        }

        return documentSets;
    }

    /// <summary>
    /// Turns each configured property into an event property holding JSON text; a property whose
    /// value is null is left out.
    /// </summary>
    private List<SelfServiceReplyProcessStartedEvent.Property> PrepareProperties(Lazy<IReadOnlyDictionary<string, object>> lazyPromotedCalculationEnvironment, Lazy<IIdentifierDeclarations> lazyIdentifierDeclarations)
    {
        List<SelfServiceReplyProcessStartedEvent.Property> properties = new List<SelfServiceReplyProcessStartedEvent.Property>();

        if (Properties.Count > 0)
        {
            var globalVarValues = lazyPromotedCalculationEnvironment.Value;

            foreach (SelfServiceTaskProperty property in Properties)
            {
                var propertyName = property.PropertyName;

                // The literals "true" and "false" are sent as booleans without any variable
                // lookup.
                if (property.Expr == "true")
                {
                    properties.Add(new SelfServiceReplyProcessStartedEvent.Property {Name = propertyName, SimpleValue = SerializeValue(true), Type = property.Type});
                    continue;
                }

                if (property.Expr == "false")
                {
                    properties.Add(new SelfServiceReplyProcessStartedEvent.Property {Name = propertyName, SimpleValue = SerializeValue(false), Type = property.Type});
                    continue;
                }

                // Expr holds the variable name that the constructor derived, so the value is read
                // straight from the record-scoped values.
                var varValue = globalVarValues[property.Expr];

                if (varValue is null)
                    continue;
    
                var i = lazyIdentifierDeclarations.Value;

                // The parse result is not checked; the value is routed by whatever type comes out.
                i.TryParseTypeName(property.Type, out ExpressionType type);

                if (type is ListType listType)
                {
                    // List values must enumerate records as dictionaries; Cast throws
                    // InvalidCastException on any other item when it is enumerated.
                    var list = ((IEnumerable)varValue).Cast<IReadOnlyDictionary<string, object>>();

                    // Configured record properties choose which fields each row sends; without
                    // them every field of the list's record type is sent.
                    if (property.RecordProperties.Count > 0)
                    {
                        properties.Add(PrepareListWithSpecifiedRecordProperties(propertyName, property, globalVarValues, list, i));
                    }
                    else
                    {
                        properties.Add(PrepareListWithoutSpecifiedRecordProperties(propertyName, listType, list));
                    }
                }
                else if (type is SetType && varValue is SetValue setValue)
                {
                    // Sets are sent as a JSON array of their elements, with Type "Set" instead of
                    // the declared type name.
                    properties.Add(new SelfServiceReplyProcessStartedEvent.Property {Name = propertyName, Type = "Set", SimpleValue = SerializeValue(setValue.Elements.ToList())});
                }
                else
                {
                    // Any other value is serialized whole and keeps its declared type name.
                    properties.Add(new SelfServiceReplyProcessStartedEvent.Property {Name = propertyName, SimpleValue = SerializeValue(varValue), Type = property.Type});
                }
            }
        }

        return properties;
    }

    private SelfServiceReplyProcessStartedEvent.Property PrepareListWithSpecifiedRecordProperties(string propertyName, SelfServiceTaskProperty listProperty, IReadOnlyDictionary<string, object> globalVarValues, IEnumerable<IReadOnlyDictionary<string, object>> listValue, IIdentifierDeclarations identifierDeclarations)
    {
        // Sends the rows as a JSON list of property lists, built from the configured record
        // properties.
        return new SelfServiceReplyProcessStartedEvent.Property {Name = propertyName, Type = "List", ListValue = SerializeValue(TransformVarList(listProperty, globalVarValues, listValue, identifierDeclarations))};
    }

    private SelfServiceReplyProcessStartedEvent.Property PrepareListWithoutSpecifiedRecordProperties(string propertyName, ListType listType, IEnumerable<IReadOnlyDictionary<string, object>> listValue)
    {
        // Sends the rows as a JSON list of property lists, built from the list's record type.
        return new SelfServiceReplyProcessStartedEvent.Property {Name = propertyName, Type = "List", ListValue = SerializeValue(TransformVarList(listType, listValue))};
    }

    private List<List<SelfServiceReplyProcessStartedEvent.Property>> TransformVarList(SelfServiceTaskProperty listProperty, IReadOnlyDictionary<string, object> globalVarValues, IEnumerable<IReadOnlyDictionary<string, object>> list, IIdentifierDeclarations identifierDeclarations)
    {
        // Each row is transformed on its own, with the global values handed to every row.
        return list.Select(r => TransformVarRecord(listProperty.RecordProperties, globalVarValues, r, identifierDeclarations)).ToList();
    }

    private List<List<SelfServiceReplyProcessStartedEvent.Property>> TransformVarList(ListType listType, IEnumerable<IReadOnlyDictionary<string, object>> list)
    {
        // The cast assumes the list's item type is a RecordType; any other item type throws
        // InvalidCastException.
        var recordType = (RecordType)listType.ItemType;
        return list.Select(r => TransformVarRecord(recordType, r)).ToList();
    }

    private List<SelfServiceReplyProcessStartedEvent.Property> TransformVarRecord(IEnumerable<SelfServiceTaskRecordProperty> recordProperties, IReadOnlyDictionary<string, object> globalVarValues, IReadOnlyDictionary<string, object> record, IIdentifierDeclarations identifierDeclarations)
    {
        // Each row is combined with the global values, so the record property expressions are
        // looked up in both.
        var combinedRecord = new BinaryStackDictionary<string, object>(record, globalVarValues);

        // Each row gets a trailing __NewRecordGuid__ entry after its configured properties.
        return recordProperties.Choose(p => TransformRecordProperty(p, combinedRecord, identifierDeclarations))
            .Append(CreateRecordGuidProperty())
            .ToList();
    }

    private List<SelfServiceReplyProcessStartedEvent.Property> TransformVarRecord(RecordType recordType, IReadOnlyDictionary<string, object> record)
    {
        // Properties of base type And and anonymous variables are left out; the rest are sent
        // properties first, then variables, and each row ends with __NewRecordGuid__.
        return recordType.Properties.DefaultEmpty().Where(p => p.Type.BaseType != ExpressionType.TypeId.And).Choose(p => TransformRecordProperty(p, record))
            .Concat(recordType.Variables.DefaultEmpty().Where(v => !v.IsAnonymous).Choose(v => TransformRecordVariable(v, record)))
            .Append(CreateRecordGuidProperty())
            .ToList();
    }

    private SelfServiceReplyProcessStartedEvent.Property CreateRecordGuidProperty()
    {
        // A fresh GUID on each call, so the same row gets a different value on every send; it is
        // typed as a string.
        return new SelfServiceReplyProcessStartedEvent.Property
        {
            Name = "__NewRecordGuid__",
            Type = ExpressionType.StringType.ToString(),
            SimpleValue = SerializeValue(Guid.NewGuid().ToString())
        };
    }

    private SelfServiceReplyProcessStartedEvent.Property TransformRecordProperty(SelfServiceTaskRecordProperty recordProperty, IReadOnlyDictionary<string, object> record, IIdentifierDeclarations identifierDeclarations)
    {
        // The value is read by the property's Expr from the combined row; a null value returns
        // null.
        object scalarValue = record[recordProperty.Expr];
        if (scalarValue == null)
            return null;

        // The declared type name is parsed only to detect sets; other values keep the configured
        // type text.
        identifierDeclarations.TryParseTypeName(recordProperty.Type, out var type);
        if (type is SetType && scalarValue is SetValue sv)
        {
            return new SelfServiceReplyProcessStartedEvent.Property {Name = recordProperty.PropertyName, Type = "Set", SimpleValue = SerializeValue(sv.Elements.ToList())};
        }
        else
        {
            return new SelfServiceReplyProcessStartedEvent.Property {Name = recordProperty.PropertyName, Type = recordProperty.Type, SimpleValue = SerializeValue(scalarValue)};
        }
    }

    private SelfServiceReplyProcessStartedEvent.Property TransformRecordProperty(Property recordProperty, IReadOnlyDictionary<string, object> record)
    {
        // The value is read by the record type's property name; a null value returns null.
        object scalarValue = record[recordProperty.Name];
        if (scalarValue == null)
            return null;

        if (recordProperty.Type is SetType && scalarValue is SetValue sv)
        {
            return new SelfServiceReplyProcessStartedEvent.Property {Name = recordProperty.Name, Type = "Set", SimpleValue = SerializeValue(sv.Elements.ToList())};
        }
        else
        {
            // Case-reference values go through CasePropertyValueBackwardsCompatible, so a
            // dictionary holding a case id is sent as that id.
            if (IsCaseType(recordProperty.Type))
            {
                scalarValue = CasePropertyValueBackwardsCompatible(scalarValue);
            }
            return new SelfServiceReplyProcessStartedEvent.Property {Name = recordProperty.Name, Type = recordProperty.Type.ToString(), SimpleValue = SerializeValue(scalarValue)};
        }
    }

    private bool IsCaseType(ExpressionType type)
    {
        // True only for a CaseReferenceType whose base type is String.
        return type != null && type.BaseType == ExpressionType.TypeId.String && type is PrivaVia.F2.UIRules.TaskManagement.CaseReferenceType;
    }

    private object CasePropertyValueBackwardsCompatible(object propertyValue)
    {
        // A dictionary that holds Builtin_CaseId is replaced by that id; any other value passes
        // through unchanged.
        if (propertyValue is IDictionary<string, object> caseDictionary)
        {
            if (caseDictionary.TryGetValue("Builtin_CaseId", out object caseId))
            {
                //old TG compatibility
                propertyValue = caseId;
            }
        }
        return propertyValue;
    }

    private SelfServiceReplyProcessStartedEvent.Property TransformRecordVariable(PrivaVia.F2.UIRules.Utility.Variable recordVariable, IReadOnlyDictionary<string, object> record)
    {
        // Variables follow the same rules as properties: a null value returns null, and sets are
        // sent as element arrays.
        object scalarValue = record[recordVariable.Name];
        if (scalarValue == null)
            return null;

        if (recordVariable.Type is SetType && scalarValue is SetValue sv)
        {
            return new SelfServiceReplyProcessStartedEvent.Property {Name = recordVariable.Name, Type = "Set", SimpleValue = SerializeValue(sv.Elements.ToList())};
        }
        else
        {
            return new SelfServiceReplyProcessStartedEvent.Property {Name = recordVariable.Name, Type = recordVariable.Type.ToString(), SimpleValue = SerializeValue(scalarValue)};
        }
    }

    /// <summary>
    /// Every value sent is JSON text from Json.NET; for example, true becomes "true" and a set's
    /// element list becomes a JSON array.
    /// </summary>
    private string SerializeValue(object obj) => JsonConvert.SerializeObject(obj);

    /// <summary>
    /// Saves the link, or null when clearing, into the built-in URL field of the case or record
    /// without field-access validation, then mirrors it into the merge data when there is any.
    /// </summary>
    private void SaveUrlFieldOnCase(string url, string builtinUrlFieldName, Guid? recordGuid, bool saveVariables, TaskGuideInstance taskGuideInstance, Hashtable caseMergeData)
    {
        // saveVariables is passed through to SaveField; ExecuteTask and DeleteReplyProcesses set
        // it only when the URL field is declared.
        TaskGuideFieldsService.SaveField(taskGuideInstance.CaseNodeId, builtinUrlFieldName, recordGuid, url, ExtensionRecordService.NonvalidatingFieldAccessValidator, saveVariables);

        if (caseMergeData != null)
        {
            // The key is the CaseFieldData prefix plus the lower-cased field name; for example,
            // "TaskGuide_Step3_Url" is stored under the prefix followed by "taskguide_step3_url".
            caseMergeData[MergeFieldConstants.CaseFieldData + builtinUrlFieldName?.ToLower()] = url;
        }
    }
}
