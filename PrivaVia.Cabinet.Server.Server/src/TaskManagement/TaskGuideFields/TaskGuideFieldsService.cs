/*
 * Loads the task-guide field data that a case keeps in its case-information extension record,
 * combines it with the parsed info-fields declarations into a FieldsDataDTO for the client, and
 * writes edited fields and calculated variables back. GetFieldsData is the main read path: it
 * checks access, loads the record, converts every declared type and field, then follows case-typed
 * fields to the referenced cases, their records and their declarations, and document-typed fields
 * to document info. The search-template overloads run each template's search, append the found
 * rows to the matching list in the same DTO and merge any newly referenced cases. Saving goes
 * through ExtensionRecordService.UpdateAll, after which SaveVariables recomputes the saved
 * variables and writes them back with a second update. Info-fields and search-template XML are
 * fetched by id and deserialized each time they are requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.APM;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using PrivaVia.Product.F2.Common.Variants;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using CuttingEdge.Conditions;
using log4net;
using FilteredPartyInfoDTO = PrivaVia.Product.F2.Common.Party.FilteredPartyInfoDTO;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields
{
    /// <summary>
    /// Instances hold only collaborator services, which the constructor creates, plus a comparer.
    /// Every method works from its arguments and these services, so one instance can be used for
    /// several cases in turn.
    /// </summary>
    public class TaskGuideFieldsService
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuideFieldsService));
        /// <summary>
        /// Localizes the user-facing texts, such as the message thrown when a case has no field
        /// data and the placeholder texts for cases that cannot be read.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public const int DATA_FIELD_VALUE_MAX_LENGTH = 1023;

        /// <summary>
        /// Each access resolves ICurrentUserService from the container again. The chain down to
        /// CurrentUserInfo is read only by VerifyRecordAccessBeforeSave, to check that the current
        /// user owns a lock key.
        /// </summary>
        private PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// The protected setters let a derived class replace these collaborators after the
        /// constructor has created the defaults.
        /// </summary>
        protected CaseService CaseService { get; set; }
        protected TaskManagementService TaskManagementService { get; set; }
        protected XmlDBHandler<InfoFieldsXml> InfoFieldsXmlHandler { get; set; }
        protected XmlDBHandler<SearchTemplatesXml> SearchTemplatesXmlHandler { get; set; }
        /// <summary>
        /// Lazy, so a PartyInfoService is only built when GetFieldsData meets a guide that declares
        /// FieldReferences.
        /// </summary>
        protected Lazy<PartyInfoService> PartyInfoService { get; set; }
        protected ExtensionRecordService ExtensionRecordService { get; set; }
        protected NodeLockService LockService { get; set; }
        protected NavigationSimpleCaseHandler NavigationSimpleCaseHandler { get; set; }
        private readonly IEqualityComparer<string> TypeNameComparer = StringComparer.InvariantCultureIgnoreCase;

        public TaskGuideFieldsService()
        {
            CaseService = new CaseService();
            TaskManagementService = new TaskManagementService();
            InfoFieldsXmlHandler = new XmlDBHandler<InfoFieldsXml>();
            SearchTemplatesXmlHandler = new XmlDBHandler<SearchTemplatesXml>();
            PartyInfoService = new Lazy<PartyInfoService>(() => new PartyInfoService());
            ExtensionRecordService = new ExtensionRecordService();
            LockService = new NodeLockService();
            NavigationSimpleCaseHandler = new NavigationSimpleCaseHandler();
        }

        /// <summary>
        /// Returns the data from an ExtensionRecord DTO on a case, along with declared fields for the case.
        /// </summary>
        /// <param name="args">Arguments to find the ExtensionRecord and check for access rights for.</param>
        /// <param name="useLock">Will pessimistically lock the task guide field data for the case.</param>
        /// <param name="infoFields">Field declarations to include in the result along with document field, list and record types and layout.</param>
        /// <returns>A data transfer object that can be easily converted into JSON for passing to the client.</returns>
        public FieldsDataDTO GetFieldsData(GetFieldsDataArgs args, InfoFieldsDefinition infoFields, bool useLock, TaskGuide guide = null, F2Case f2case = null, ExtensionRecordDTO extensionRecordDTO = null)
        {
            // Checked before anything else, so a missing declaration set fails with an argument
            // exception before any database access or lock is taken.
            Condition.Requires(infoFields, "infoFields").IsNotNull();

            // A case supplied by the caller is used as is and no access check is made here;
            // otherwise read access is verified and the case that the check returns is reused
            // below.
            f2case = f2case ?? CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Read);

            var caseNodeId = f2case.NodeId;

            // The guide is only looked up when the caller did not pass one, which lets callers
            // that already hold it avoid a second lookup.
            if (guide == null)
                guide = this.TaskManagementService.GetTaskGuideFromCaseNodeId(caseNodeId, true);

            // useLock is passed through as the fourth argument of GetCaseInfo, so the pessimistic
            // lock from the parameter docs is taken here, when the record is loaded.
            if (extensionRecordDTO == null)
                extensionRecordDTO = ExtensionRecordService.GetCaseInfo(caseNodeId, true, false, useLock);

            // A case with a task guide but no stored record cannot be shown, so the detail goes to
            // the log and the user receives only a localized, general message in the
            // InvalidOperationException.
            if (extensionRecordDTO == null)
            {
                Logger.Error($"Task guide on case (node id = {caseNodeId}) has no persisted field data for case information in ExtensionRecord table. Might be fixed with EsdhAdm.");
                throw new InvalidOperationException(_("Task guide could not be loaded. Please contact the system administrator."));
            }

            // The callback writes each predefined case value into the loaded record through its
            // indexer, so these values reach the client together with the stored fields, and a
            // predefined value replaces any stored field that has the same id.
            PredefinedEnvironmentFactory.AddCaseFields(caseNodeId, taskGuideKey: guide?.TaskGuideKey, (id, value) => extensionRecordDTO.Record[id] = value);

            // Each enumeration type is copied with its name and its items as title and value
            // pairs, so the client can show titles while the stored data keeps the values.
            var enums = infoFields.GetEnumerationTypes().Select(t => new FieldsDataDTO.Enumeration
            {
                Name = t.Name,
                Items = t.EnumerationItems.Select(i => new FieldsDataDTO.EnumerationItem
                {
                    Title = i.Title,
                    Value = i.Value
                }).ToArray()
            }).ToArray();

            var sets = infoFields.GetSetTypes().Select(t => new FieldsDataDTO.Set
            {
                Name = t.Name,
                EnumType = t.EnumType,
            }).ToArray();

            // Rules on record types and their members are sent as expression strings through
            // GetExpression; a missing rule stays null. Members are built like the top-level
            // fields below, except for LayoutOnly. MinLength and MaxLength use int.TryParse, so a
            // validator Min of "5" gives 5 while a missing, empty or non-numeric Max gives null.
            var records = infoFields.GetRecordTypes().Select(t => new FieldsDataDTO.Record
            {
                Name = t.Name,
                Writable = t.Writable?.GetExpression(),
                AddRecordAccess = t.AddRecordAccess?.GetExpression(),
                DeleteRecordAccess = t.DeleteRecordAccess?.GetExpression(),

                Members = t.Members.Select(m => new FieldsDataDTO.FieldDeclaration
                {
                    Name = m.Name,
                    Title = m.Title,
                    Type = m.Type,
                    MinLength = int.TryParse(m.StringLengthValidator?.Min, out int min) ? min : (int?)null,
                    MaxLength = int.TryParse(m.StringLengthValidator?.Max, out int max) ? max : (int?)null,
                    Regex = CreateRegexValidatorDTO(m, guide.TaskGuideKey, guide.Localize),
                    Writable = m.Writable?.GetExpression(),
                    ItemVisible = new FieldsDataDTO.ItemVisible()
                    {
                        Items = m.ItemVisible?.Items?.DefaultEmpty()
                            .Select(i => new FieldsDataDTO.ItemVisible.Item()
                            {
                                Values = i.Values,
                                Expr = i.GetExpression()
                            })
                            .ToArray(),
                        DefaultItem = m.ItemVisible?.DefaultItem?.GetExpression(),
                        All = m.ItemVisible?.All?.GetExpression()
                    }
                }).ToArray()
            }).ToArray();

            // Each list type only carries its name and the name of the record type its rows use,
            // which the client looks up in the records array above.
            var lists = infoFields.GetListTypes().Select(t => new FieldsDataDTO.List
            {
                Name = t.Name,
                Type = t.RecordType
            }).ToArray();

            // The top-level field declarations, shaped like the record members above plus the
            // LayoutOnly flag; a field without a regex validator gets a null Regex from
            // CreateRegexValidatorDTO.
            var members = infoFields.Fields.Select(d => new FieldsDataDTO.FieldDeclaration
            {
                Name = d.Name,
                Title = d.Title,
                Type = d.Type,
                MinLength = int.TryParse(d.StringLengthValidator?.Min, out int min) ? min : (int?)null,
                MaxLength = int.TryParse(d.StringLengthValidator?.Max, out int max) ? max : (int?)null,
                Regex = CreateRegexValidatorDTO(d, guide.TaskGuideKey, guide.Localize),
                Writable = d.Writable?.GetExpression(),
                LayoutOnly = d.LayoutOnly,
                ItemVisible = new FieldsDataDTO.ItemVisible()
                {
                    Items = d.ItemVisible?.Items?.DefaultEmpty()
                        .Select(i => new FieldsDataDTO.ItemVisible.Item()
                        {
                            Values = i.Values,
                            Expr = i.GetExpression()
                        })
                        .ToArray(),
                    DefaultItem = d.ItemVisible?.DefaultItem?.GetExpression(),
                    All = d.ItemVisible?.All?.GetExpression()
                }
            }).ToArray();


            // Collects every long value held in a case-typed field, at top level or in list rows,
            // and resolves them to navigation cases, with placeholders for cases that cannot be
            // found.
            var caseFieldNodes = BuildFieldDataCases(extensionRecordDTO, infoFields);

            // An empty known-ids set means that the info-fields declarations of every referenced
            // case's guide are loaded, once for each distinct InfoFieldsXml_Id.
            var (caseReferences, infoFieldsReferences) = BuildCaseAndInfoFieldsReferences(caseFieldNodes, new HashSet<long>());

            // Follows case fields one level further: cases named by case-typed fields in the
            // referenced cases' own records are added to the case list.
            caseFieldNodes = AddFieldDataCasesFromCaseReferences(caseFieldNodes, caseReferences, infoFieldsReferences);

            // Referenced records that could not be loaded have a null Data and are dropped, and
            // the case's own record is left out by Id here because it is appended once on the next
            // line.
            var documentCaseExtensionRecords = caseReferences.Select(cr => cr.Data).Where(r => r != null && r.Id != extensionRecordDTO.Id);

            // Document fields are gathered from the referenced cases' records and from this case's
            // record, and BuildFieldDataDocuments removes duplicate records by NodeId before
            // collecting.
            var documents = BuildFieldDataDocuments(documentCaseExtensionRecords.Append(extensionRecordDTO), infoFields);

            var def = guide.FieldReferences;
            var filteredPartyInfo = (FilteredPartyInfoDTO)null;
            StringsKeyValuePair[] filteredCaseInfo = null;

            // Party data and filtered case properties are only fetched when the guide declares
            // FieldReferences; otherwise both stay null in the result.
            if (def != null)
            {
                filteredPartyInfo = PartyInfoService.Value.GetFilteredPartyInfoForCase(def.NodePartyTypes, def.PartyProperties, def.PartyTypes, caseNodeId, def.IncludeAllParties);
                filteredCaseInfo = CaseService.GetFilteredCaseInfo(f2case, def.CaseProperties);
            }

            // Version details of the guide; lastmodified becomes null when the guide has no
            // LastModified value, and otherwise uses the short date format of the current culture.
            var taskGuideInfo = new StringsKeyValuePair[]
            {
                new StringsKeyValuePair("versionnumber", guide.VersionNumber),
                new StringsKeyValuePair("lastmodified", guide.LastModified?.ToShortDateString()),
                new StringsKeyValuePair("dataversion", guide.DataVersion)
            };

            var result = new FieldsDataDTO(
                enums, sets, records, lists, members, extensionRecordDTO, filteredPartyInfo, filteredCaseInfo, taskGuideInfo, documents.ToArray(), caseFieldNodes.ToArray(), caseReferences.ToArray(), infoFieldsReferences.Values.ToArray()
            );

            return result;
        }

        /// <summary>
        /// Finds the document nodeIds from the fields in the field data records, and uses the DocumentField factory methods to build the populated documents for these.
        /// </summary>
        /// <param name="fieldDataRecords"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        private List<DocumentField> BuildFieldDataDocuments(
            IEnumerable<ExtensionRecordDTO> fieldDataRecords,
            InfoFieldsDefinition def)
        {
            // Keyed by document node id, so a document named by several fields or records is added
            // once and fetched once.
            var result = new Dictionary<long, DocumentField>();
            // ExtensionRecordDTOComparer treats records with the same NodeId as equal, so each
            // case's record is scanned only once even when it arrives twice.
            foreach (var fieldDataRecord in fieldDataRecords.Distinct(new ExtensionRecordDTOComparer()))
                BuildFieldDataDocuments(fieldDataRecord, def, result);

            return result.Values.ToList();
        }
        /// <summary>
        /// Top-level fields are checked against the top-level declarations, and list rows against
        /// the member declarations of the list's record type. The context for messages is the list
        /// name with a 1-based row number, so the second row of a list named Parties gives
        /// "Parties[2]".
        /// </summary>
        private void BuildFieldDataDocuments(ExtensionRecordDTO fieldDataRecord, InfoFieldsDefinition def, Dictionary<long, DocumentField> result)
        {
            AddFieldDataDocuments(fieldDataRecord.Record, def.Fields, result, null);

            // A record with no lists contributes only its top-level document fields.
            if (fieldDataRecord.Lists == null)
                return;

            foreach (var list in fieldDataRecord.Lists)
            {
                // A list whose name has no usable declaration gets an empty declaration list, so
                // its rows yield no documents.
                var recordInfoFields = GetRecordInfoFieldsForListField(list.Name, def);
                var numRow = 0;
                foreach (var row in list.Rows)
                    AddFieldDataDocuments(row, recordInfoFields, result, listElementContextForErrorMsg: $"{list.Name}[{++numRow}]");
            }
        }

        /// <summary>
        /// Finds the document nodeIds from the record fields declared as type "Document", and uses the DocumentField factory methods to build the populated documents for these.
        /// </summary>
        /// <param name="fieldDataRecord"></param>
        /// <param name="defs"></param>
        /// <param name="documents">a Dictionary with ID as key in order to ensure distinct documents</param>
        private void AddFieldDataDocuments(ExtensionRecord fieldDataRecord, List<InfoFieldDefinition> defs, Dictionary<long, DocumentField> documents, string listElementContextForErrorMsg)
        {
            // A field counts as a document when its declaration's type is "document" in any letter
            // case and its value is not null; fields without a matching declaration are ignored.
            var fields = fieldDataRecord.GetFields();
            var declaredDocumentFields = defs.Where(d => d.Type?.ToLower() == "document").ToDictionary(d => d.Name, d => d);
            var documentFields = fields.Where(f => f.Value != null && declaredDocumentFields.ContainsKey(f.Name)).ToList();

            foreach (var dfd in documentFields)
            {
                AddDocumentsFromDocumentField(dfd, documents, listElementContextForErrorMsg);
            }
        }

        private void AddDocumentsFromDocumentField(ExtensionField documentField, Dictionary<long, DocumentField> documents, string listElementContextForErrorMsg)
        {
            // Combines the list context and field name for log messages, for example
            // "Parties[2].Attachment", or just "Attachment" for a top-level field.
            var errorContext = listElementContextForErrorMsg != null
                ? listElementContextForErrorMsg + "." + documentField.Name
                : documentField.Name;
            // Used only on the access-denied path below, where the parent dossier is read with
            // node access checks on reads turned off.
            F2SimpleDossierDerivedHandler partHandler =
                new()
                {
                    DisableNodeAccessChecksOnReads = true
                };
            string value = null;
            try
            {
                // The value is first coerced to the document type as a string; when that throws,
                // the whole field is skipped with a warning. The value's GetType in that warning
                // cannot meet null, because fields with null values are filtered out earlier.
                value = ValueConverter.Coerce(documentField.Name, documentField.Value, ExpressionType.DocumentType) as string;

            }
            catch
            {
                Logger.WarnFormat(
                    "Value in Document field cannot be interpreted as a document. The Value is ignored, field name={0}, value={1}, value type={2}",
                    documentField.Name, documentField.Value, documentField.Value.GetType());
                return;
            }

            // The coerced value is a comma-separated list of node ids, so "101,202" gives two ids,
            // and a null value gives none.
            string[] documentNodeIds = value?.Split(',') ?? new string[0];
            long documentNodeId;
            // Resolved once per field and used for every lookup of that field's documents.
            var esdhUserInfo=ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            foreach (var taskGuideValueId in documentNodeIds)
            {
                // long.TryParse with its default style accepts leading and trailing spaces, so "
                // 202" still parses; ids that are already in the dictionary are not fetched again.
                if (long.TryParse(taskGuideValueId, out documentNodeId) && !documents.ContainsKey(documentNodeId))
                {
                    try
                    {
                        // A null result means the server gave nothing for this id; it is logged at
                        // debug level and no entry is added for it.
                        var document = DocHandler.GetDocumentInfo(documentNodeId, -1, esdhUserInfo, false) ;

                        if (document != null)
                            documents.Add(documentNodeId, DocumentField.FromDocument(document));
                        else
                            Logger.DebugFormat("No document returned by server for node id='" + taskGuideValueId + "' specified by field='" + errorContext +
                                               "' in task guide.");
                    }
                    catch (Exception ex) when
                        (ex is AccessDeniedException or AccessToDocumentDeniedException)
                    {
                        // When the user may not read the document, the lookup is repeated with its
                        // last argument true to find the parent dossier, and an entry built from
                        // the dossier's document number and last updater is added instead of the
                        // full document info.
                        Logger.DebugFormat("Access denied to document with node id='" + taskGuideValueId + "' specified by field='" + errorContext + "' in task guide.");
                        try
                        {
                            var doc = DocHandler.GetDocumentInfo(documentNodeId, -1, esdhUserInfo, true);

                            var dossier = partHandler.Read(doc.parentId, false);
                            documents.Add(documentNodeId, DocumentField.FromResponsible(documentNodeId, dossier.DocumentNumber, dossier.LastUpdatedByUserName));
                        }
                        catch
                        {
                            // Any failure in the fallback is only logged, so one unreadable
                            // document does not stop the other ids or fields from loading.
                            Logger.Error($"could not load dossier for document with id='{taskGuideValueId}' specified by field='{errorContext}'");
                        }
                    }
                }
                else
                    Logger.WarnFormat("Could not generate document node id from '" + taskGuideValueId + "' specified by field='" + errorContext + "' in task guide. Value is ignored.");
            }
        }

        /// <summary>
        /// Finds the document nodeIds from the record fields declared as type "Document", and uses the DocumentField factory methods to build
        /// the populated documents for these.
        /// </summary>
        /// <param name="fieldDataRecord"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public HashSet<DocumentField> GetFieldDataDocuments(ExtensionRecordDTO fieldDataRecord, InfoFieldsDefinition def)
        {
            // Runs the same collection as GetFieldsData for one record only, with duplicates
            // already removed by node id.
            var documents = new Dictionary<long, DocumentField>();
            BuildFieldDataDocuments(fieldDataRecord, def, documents);
            return documents.Values.ToHashSet();
        }

        public FieldsDataDTO GetFieldsDataWithSearchTemplateResults(
            F2Case f2case,
            TaskGuide guide,
            InfoFieldsDefinition infoFields,
            bool useLock,
            Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment,
            ExtensionRecordDTO extensionRecordDTO = null)
        {
            FieldsDataDTO fields;
            // When the calculation environment already exists, or the guide has search templates,
            // its FieldsDataDTO is used, and reading Value creates the environment if needed;
            // otherwise the plain field data is loaded without building an environment.
            if (lazyVarCalculationEnvironment.IsValueCreated
                || guide.SearchTemplatesXml_Id != null)
            {
                fields = lazyVarCalculationEnvironment.Value.FieldsDataDTO;

            }
            else
            {
                fields = GetFieldsData(new GetFieldsDataArgs() { CaseNodeId = f2case.NodeId }, infoFields, useLock: useLock, guide: guide, f2case: f2case, extensionRecordDTO: extensionRecordDTO);
            }


            return fields;
        }
        /// <summary>
        /// Fills the calculation outputs through the task management service, then, when asked,
        /// runs every search template of the guide and merges the results into the fields DTO that
        /// came back from that call.
        /// </summary>
        public void GetFieldsDataWithSearchTemplateResults(
              F2Case f2case,
              long taskGuideInstanceId,
              TaskManagementService ts,
            TaskGuide guide,

            out bool allowVarIdentifiersInVars,
            out FieldsDataDTO fields,
            out IIdentifierDeclarations identifierDeclarations,
           out Dictionary<string, object> globalCalculationEnvironment,
            out VarOrdering varOrdering,
            List<string> errors,
            ExtensionRecord newRecord,
            Dictionary<string, object> initialScope,
            bool excludeVarValues,
            bool includeSearchTemplateData,
            bool includeLayout,
                  InfoFieldsDefinition infoFields,
            bool useLock,
            ExtensionRecordDTO extensionRecordDTO = null)
        {
            Condition.Requires(infoFields, "infoFields").IsNotNull();

            // Lazy, and read only after the && test at the search step, so the search-template XML
            // is never loaded or deserialized when includeSearchTemplateData is false.
            Lazy<IEnumerable<TaskGuideSearchTemplateDefinition>> studies =
                Lazy.New<IEnumerable<TaskGuideSearchTemplateDefinition>>(() =>
                {
                    var searchTemplatesDefinition = GetSearchTemplatesFromId(guide.SearchTemplatesXml_Id)?.SearchTemplates;
                    return searchTemplatesDefinition.DefaultEmpty();
                });

            // All out parameters are assigned here, and any problems found while building the
            // environment are added to the caller's errors list.
            ts.GetCalculationEnvironment(
            f2case,
            taskGuideInstanceId,
            guide,

            out allowVarIdentifiersInVars,
            out fields,
            out identifierDeclarations,
            out globalCalculationEnvironment,
            out varOrdering,
            errors,
              excludeVarValues: excludeVarValues,
                  infoFields: infoFields,
            useLock: useLock,
               newRecord: newRecord,
               initialScope: initialScope,
                extensionRecordDTO: extensionRecordDTO);




            if (includeSearchTemplateData && studies.Value.Any())
            {
                // The case handler and the method and class repositories are built once and shared
                // by every template; the repositories are needed to parse the templates' input
                // expressions.
                CaseHandler caseHandler = new CaseHandler();
                var methods = TaskManagementStandardMethods.BuildRepository();

                var classes = StandardClassTypes.BuildRepository();

                // One stopwatch is restarted for each template and each elapsed time is appended,
                // giving for example "Open cases - 00:00:00.1234567. "; skipped templates add
                // nothing, so the string can stay empty and the debug line is then left out.
                var sw = new Stopwatch();
                var searchTemplateTime = "";
                foreach (var searchTemplate in studies.Value)
                {
                    using (APMGlobal.ExecuteInAPMSpan(name: "SearchTemplate: Name = " + searchTemplate.Name, typeExternal: "taskmanagement", ("CaseNodeId", f2case.NodeId.ToString())))
                    {
                        GetSearchTemplateResults(
                            searchTemplate,
                            infoFields,
                            fields,
                            identifierDeclarations,
                            methods, classes,
                            globalCalculationEnvironment, caseHandler, sw, ref searchTemplateTime, includeLayout);
                    }

                }

                if (!string.IsNullOrEmpty(searchTemplateTime))
                    Logger.Debug($"Search template load time(s) for case ID {f2case.NodeId}: {searchTemplateTime}");
            }
        }

        private void GetSearchTemplateResults(
            TaskGuideSearchTemplateDefinition searchTemplate,
            InfoFieldsDefinition fieldDefinitions,
            FieldsDataDTO fields,
            IIdentifierDeclarations identifierDeclarations, IMethodRepository methods, IClassTypeRepository classes,
            Dictionary<string, object> globalCalculationEnvironment,
            CaseHandler caseHandler,
            Stopwatch sw,
            ref string searchTemplateTime,
            bool includeLayout)
        {
            // Templates marked LayoutOnly only run when layout data is requested.
            if (!includeLayout && searchTemplate.LayoutOnly)
                return;

            List<SearchTemplateConditionValue> searchTemplateInputs;
            List<string> inputForLogging;
            using (APMGlobal.ExecuteInAPMSpan(name: "SearchTemplate: Get inputs", typeExternal: "taskmanagement", ("Name", searchTemplate.Name)))
            {
                (searchTemplateInputs, inputForLogging) = GetSearchTemplateInputs(searchTemplate, identifierDeclarations, methods, classes, globalCalculationEnvironment);
            }

            // The template is identified by its Source, its title is a fixed text, and the
            // evaluated inputs become the condition values.
            var arguments = new F2DossierSearchArguments
            {
                SearchTemplateSearchArgs = new PrivaVia.Product.F2.Common.SearchTemplates.Utility.SearchTemplateSearchArgs
                {
                    SearchTemplateId = searchTemplate.Source,
                    SearchTemplateTitle = "UNKNOWN TITLE",
                    ConditionValues = searchTemplateInputs
                }
            };

            sw.Restart();
            // A template's own MaxRows wins, and the application setting is the fallback when it
            // has none.
            var maxrows = searchTemplate.MaxRows ?? TaskManagementAppSettings.MaxNumberOfSearchTemplateRows;
            List<F2Case> searchResult;
            try
            {
                using (APMGlobal.ExecuteInAPMSpan(name: "SearchTemplate: Do the search", typeExternal: "taskmanagement", ("Name", searchTemplate.Name)))
                {
                    searchResult = caseHandler.Search(arguments, maxrows);
                }
            }
            catch (Exception)
            {
                // The logged inputs are joined so that ["Count = 3", "Open = True"] reads "(Count
                // = 3), (Open = True)" inside the message; throw; then rethrows the original
                // exception with its stack trace.
                var input = StringUtility.Utility.Join("), (", inputForLogging);
                Logger.Error($"Failed to execute search template '{searchTemplate.Source}' with arguments ({input}).");
                throw;
            }
            // The elapsed time covers only the search itself, not the input evaluation or the
            // merging.
            sw.Stop();
            searchTemplateTime += $"{searchTemplate.Name} - {sw.Elapsed}. ";
            var casesInSearchResult = new HashSet<long>();
            using (APMGlobal.ExecuteInAPMSpan(name: "SearchTemplate: Integrate search results", typeExternal: "taskmanagement", ("Name", searchTemplate.Name), ("Number of results", searchResult.Count.ToString())))
            {
                // Appends the found rows to the list named after the template and collects node
                // ids from its case-typed columns into casesInSearchResult.
                PopulateListFromSearchTemplateOutput(searchTemplate, fieldDefinitions, fields, searchResult, casesInSearchResult, globalCalculationEnvironment);

                // Cases already resolved from case fields are removed so they are not searched or
                // added a second time.
                foreach (var c in fields.Cases)
                    casesInSearchResult.Remove(c.NodeId); // Remove those cases already fetched from a case field

                // These are the node ids of the found cases themselves; passed as
                // casesWithReadAccess, they make GetCaseInfo receive true as its third argument
                // for any referenced case that is also one of the found cases.
                var casesInSearchResultIds = searchResult.Select(c => c.NodeId).ToHashSet();

                var newCasesReferences = GetCasesFromCaseNodeIds(casesInSearchResult);

                // Info-fields ids that are already in the DTO, so their declarations are not built
                // or added again.
                var infoFieldsAndDocumentReferences = fields.InfoFieldsReferences.Select(ifr => ifr.InfoFieldsId).ToHashSet();

                var (caseReferences, infoFieldsReferences) = BuildCaseAndInfoFieldsReferences(newCasesReferences, infoFieldsAndDocumentReferences, casesInSearchResultIds);

                // The new references, declarations and cases are merged into the arrays of the
                // existing DTO with Union, so the caller sees the template's results in the same
                // object.
                fields.CaseReferences = fields.CaseReferences.Union(caseReferences).ToArray();
                fields.InfoFieldsReferences = fields.InfoFieldsReferences.Union(infoFieldsReferences.Values).ToArray();

                fields.Cases = fields.Cases.Union(newCasesReferences).ToArray();
            }

        }

        private (List<SearchTemplateConditionValue> searchTemplateInputs, List<string> inputForLogging) GetSearchTemplateInputs(
            TaskGuideSearchTemplateDefinition searchTemplate,
            IIdentifierDeclarations identifierDeclarations, IMethodRepository methods, IClassTypeRepository classes,
            Dictionary<string, object> globalCalculationEnvironment)
        {
            var searchTemplateInputs = new List<SearchTemplateConditionValue>();
            var inputForLogging = new List<string>();
            // Each input may have a single-value expression and a from/to pair; whichever
            // expression texts exist are parsed with the task guide converter settings and
            // evaluated against the global calculation environment.
            var inputs = searchTemplate.Inputs.DefaultEmpty();
            foreach (var input in inputs)
            {
                var inputValue = (object)null;
                var inputFromValue = (object)null;
                var inputToValue = (object)null;
                if (input.Expression == null && input.InputExpression != null)
                {

                    // The parsed tree is stored on the input definition, and the evaluated value
                    // is kept only in the local variable.
                    input.Expression = ExpressionParser.ParseAndConvert(input.InputExpression, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, identifierDeclarations, methods, classes, null);
                    inputValue = input.Expression.Evaluate(globalCalculationEnvironment);
                }
                if (input.FromExpression == null && input.InputFromExpression != null)
                {

                    input.FromExpression = ExpressionParser.ParseAndConvert(input.InputFromExpression, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, identifierDeclarations, methods, classes, null);
                    inputFromValue = input.FromExpression.Evaluate(globalCalculationEnvironment);
                }
                if (input.ToExpression == null && input.InputToExpression != null)
                {

                    input.ToExpression = ExpressionParser.ParseAndConvert(input.InputToExpression, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, identifierDeclarations, methods, classes, null);
                    inputToValue = input.ToExpression.Evaluate(globalCalculationEnvironment);
                }

                // Branches are tested in order: bool, long value, long range, decimal value,
                // decimal range, string, date value, date range. So an input with a decimal single
                // value and a long from-value becomes a long range. A value of any other type, or
                // null values throughout, adds no condition for that input.
                if (inputValue is bool b)
                {
                    // True maps to Yes and false to No; the DontCare and Undefined states of the
                    // enum are never produced here.
                    searchTemplateInputs.Add(new SearchTemplateBoolConditionValue
                    {
                        Id = input.Parameter,
                        ConditionValue = b == true ? YesNoDontCareUndefinedType.Yes : YesNoDontCareUndefinedType.No
                    });
                    inputForLogging.Add($"{input.Parameter} = {b}");
                }
                else if (inputValue is long l)
                {
                    // A single integer becomes a range whose from and to are both that value, so 7
                    // searches from 7 to 7.
                    searchTemplateInputs.Add(new SearchTemplateIntConditionValue
                    {
                        Id = input.Parameter,
                        ConditionFromValue = (int)l,
                        ConditionToValue = (int)l
                    });
                    inputForLogging.Add($"{input.Parameter} = {l}");
                }
                else if (inputFromValue is long || inputToValue is long)
                {
                    // A missing end stays null, so from 5 with no to-value gives a range with only
                    // a lower bound of 5.
                    searchTemplateInputs.Add(new SearchTemplateIntConditionValue
                    {
                        Id = input.Parameter,
                        ConditionFromValue = (int?)(inputFromValue as long?),
                        ConditionToValue = (int?)(inputToValue as long?)
                    });
                    inputForLogging.Add($"{input.Parameter} = {inputFromValue} to {inputToValue}");
                }
                else if (inputValue is decimal d)
                {
                    // A single decimal is sent as a closed range with equal ends, like the integer
                    // case.
                    searchTemplateInputs.Add(new SearchTemplateDecimalConditionValue
                    {
                        Id = input.Parameter,
                        ConditionFromValue = d,
                        ConditionToValue = d
                    });
                    inputForLogging.Add($"{input.Parameter} = {d}");
                }
                else if (inputFromValue is decimal || inputToValue is decimal)
                {
                    searchTemplateInputs.Add(new SearchTemplateDecimalConditionValue
                    {
                        Id = input.Parameter,
                        ConditionFromValue = inputFromValue as decimal?,
                        ConditionToValue = inputToValue as decimal?
                    });
                    inputForLogging.Add($"{input.Parameter} = {inputFromValue} to {inputToValue}");
                }
                else if (inputValue is string s)
                {
                    searchTemplateInputs.Add(new SearchTemplateStringConditionValue
                    {
                        Id = input.Parameter,
                        ConditionValue = s
                    });
                    inputForLogging.Add(input.Parameter + " = " + s);
                }
                else if (inputValue is DateTime dt)
                {
                    // A single date becomes a date range whose two ends both wrap that same
                    // DateTime.
                    searchTemplateInputs.Add(new SearchTemplateDateConditionValue
                    {
                        Id = input.Parameter,
                        ConditionFromValue = new NamedOrRegularDate(dt),
                        ConditionToValue = new NamedOrRegularDate(dt)
                    });
                    inputForLogging.Add($"{input.Parameter} = {dt}");
                }
                else if (inputFromValue is DateTime || inputToValue is DateTime)
                {
                    // Only ends that evaluated to DateTime are set; the other end stays null and
                    // leaves that side of the range open.
                    searchTemplateInputs.Add(new SearchTemplateDateConditionValue
                    {
                        Id = input.Parameter,
                        ConditionFromValue = inputFromValue is DateTime fd ? new NamedOrRegularDate(fd) : null,
                        ConditionToValue = inputToValue is DateTime td ? new NamedOrRegularDate(td) : null,
                    });
                    inputForLogging.Add($"{input.Parameter} = {inputFromValue} to {inputToValue}");
                }
            }

            return (searchTemplateInputs, inputForLogging);
        }

        private void PopulateListFromSearchTemplateOutput(
            TaskGuideSearchTemplateDefinition searchTemplate,
            InfoFieldsDefinition fieldDefinitions,
            FieldsDataDTO fields,
            List<F2Case> searchResult,
            HashSet<long> casesInSearchResult,
            Dictionary<string, object> globalCalculationEnvironment)
        {
            // The template's Type names a list type, and the members of that list type's record
            // type become the columns copied out of every search result row.
            var listFields = fieldDefinitions.GetRecordTypeFromListTypeName(searchTemplate.Type);

            // Results go into the list whose name equals the template's Name; without one nothing
            // is added and the environment entry below is not created either.
            var list = fields.Data.Lists.FirstOrDefault(l => l.Name == searchTemplate.Name);
            if (list == null)
            {
                Logger.Warn("Could not find any list to populate from search template result. Was looking for list name '" + searchTemplate.Name + "'");
                return;
            }

            var allRecords = new List<Dictionary<string, object>>();
            // The entry points at the same list object that the loop fills, so expressions reading
            // the template's name see all rows once the loop ends.
            globalCalculationEnvironment[searchTemplate.Name] = allRecords;

            foreach (var row in searchResult)
            {
                var rowValue = new ExtensionRow();
                var row2 = new Dictionary<string, object>();
                foreach (var property in listFields.Members)
                {
                    // A column without a matching search value, or with a null value, falls back
                    // to the member's typed default.
                    var value = row?.SearchTemplateValues?.FirstOrDefault(v => v.Id == property.Name)?.GetValue();
                    if (value == null)
                        value = property.TypedDefaultValueOrEmpty(fieldDefinitions);

                    // Integer values are widened to long, so 42 becomes 42L; that lets the case
                    // test below match and keeps numbers in the long form used by the other field
                    // data.
                    if (value is int intValue) value = (long)intValue;

                    rowValue[property.Name] = value;

                    row2[property.Name] = value;

                    // Values in case-typed columns are gathered so the caller can resolve those
                    // cases and load their data.
                    if (property.Type.ToLower() == "case" && value is long nodeId)
                    {
                        casesInSearchResult.Add(nodeId);
                    }
                }
                // Rows are appended after any existing rows of the list; nothing is cleared first.
                list.Rows.Add(rowValue);
                allRecords.Add(row2);
            }
        }

        private PrivaVia.Product.F2.Common.TaskManagement.RegexValidatorDTO CreateRegexValidatorDTO(InfoFieldDefinition field, string guideKey, bool localize)
        {
            // A field without a regex validator sends null, so the client does no pattern check
            // for it.
            if (field.RegexValidator == null)
                return null;

            // The error message is passed through the guide's localization with the guide key and
            // its Localize flag.
            return new RegexValidatorDTO
            {
                Pattern = field.RegexValidator.Pattern,
                ErrorMessage = TaskGuideUtility.Localize(field.RegexValidator.ErrorMessage, guideKey, localize)
            };

        }

        /// <summary>
        /// Set defaults in ContextExtensionFields, create ExtensionRecord and update lists.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="fieldDefinitions"></param>
        /// <param name="varDTOs"></param>
        public ExtensionRecord CreateOrUpdateExtensionRecordWithDefaults(
            long nodeId,
            InfoFieldsDefinition fieldDefinitions,
            TaskManagementService tms = null,
            TaskGuide taskGuide = null,
            IReadOnlyList<VarDTO> varDTOs = null)
        {
            // The fourth argument true is the same position that GetFieldsData passes as useLock.
            // A null result means the case has no record yet, and then every declared field gets
            // its default.
            var newRecord = new ExtensionRecord();
            var createOrUpdateResult = ExtensionRecordService.GetCaseInfo(nodeId, false, false, true);
            var recordsExists = createOrUpdateResult != null;

            var listUpdateActions = new List<PrivaVia.Product.F2.Common.Extensions.ExtensionListUpdateArgs.ListAction>();

            foreach (var ifd in fieldDefinitions.Fields)
            {
                // Only fields with a Direct reference type get defaults or lists here; all other
                // declarations are skipped.
                if (ifd.ExpressionReferenceType == InfoFieldDefinition.ReferenceType.Direct)
                {

                    var infoType = fieldDefinitions.TypeLookup[ifd.Type];
                    if (infoType is ListTypeDefinition listType)
                    {
                        // For an existing record, a list field that the record does not have yet
                        // is registered on newRecord so it is created when the record is saved.
                        if (recordsExists)
                        {
                            if (!createOrUpdateResult.Record.GetLists().Any(l => l.Name == ifd.Name))
                                newRecord.RegisterList(ifd.Name);

                            // Update existing extension list if new members have been added since last save.

                            var list = ExtensionRecordService.GetList(createOrUpdateResult.Record, createOrUpdateResult.Id, ifd.Name, false, true);

                            if (list != null)
                            {
                                var recordType = fieldDefinitions.GetRecordType(listType.RecordType);
                                foreach (var row in list.Rows)
                                {
                                    var hasAdditionalFields = false;
                                    foreach (var field in recordType.Members)
                                    {
                                        if (!row.ContainsKey(field.Name))
                                        {
                                            row[field.Name] = field.TypedDefaultValueOrEmpty(fieldDefinitions);
                                            hasAdditionalFields = true;
                                        }
                                    }
                                    // Rows that already had every member produce no action, so
                                    // unchanged rows are not written again.
                                    if (hasAdditionalFields) // Only update if new members
                                        listUpdateActions.Add(new ExtensionListUpdateArgs.UpdateAction { Row = row });
                                }
                            }
                        }
                        else
                        {
                            // Without a stored record, every list is registered on the new record.
                            newRecord.RegisterList(ifd.Name);
                        }
                    }
                    else
                    {
                        // A default is only written for a missing key, so stored values are never
                        // overwritten with defaults.
                        if (!recordsExists || createOrUpdateResult.Record.ContainsKey(ifd.Name) == false)
                            newRecord[ifd.Name] = ifd.TypedDefaultValueOrEmpty(fieldDefinitions);
                    }
                }
            }

            // Don't persist if no fields and nothing to update - just return existing record.
            var result = (newRecord.GetFields().Any() || newRecord.GetLists().Any() || recordsExists == false)
                ? ExtensionRecordService.CreateOrUpdateRecordWithDefaults(nodeId, NodeTypes.EsdhCase, ExtensionConstants.CaseInfoProcessName, newRecord, createOrUpdateResult, ExtensionRecordService.NonvalidatingFieldAccessValidator).Record
                : createOrUpdateResult.Record;

            // List row updates are only sent for a record that existed before; the action list
            // returned by AddActionsForUnregisteredLists is what gets sent, and nothing is sent
            // when it is empty.
            if (recordsExists)
            {
                listUpdateActions = result.AddActionsForUnregisteredLists(listUpdateActions);

                if (listUpdateActions.Any())
                {

                    var args = new ExtensionListUpdateArgs(createOrUpdateResult.Id)
                    {
                        Actions = listUpdateActions
                    };

                    ExtensionRecordService.UpdateLists(args, NodeTypes.EsdhCase, nodeId, result, ExtensionRecordService.NonvalidatingFieldAccessValidator);
                }
            }

            // After defaults are written, the variables marked as saved are recalculated and
            // stored, using the nonvalidating field access validator.
            SaveVariables(
              nodeId,
              result,
              fieldAccessValidator: ExtensionRecordService.NonvalidatingFieldAccessValidator, // Bypassing field validation - It is assumed more correct values be provided by the calculation rules than a form filler from the UI.
              tms: tms,
              taskGuide: taskGuide,
              varDTOs: varDTOs);
            return result;
        }

        /// <summary>
        /// Checks run in this order: lock key ownership, when a key is given, then loading the
        /// instance and guide, write access to the case, and finally that the case is not locked.
        /// </summary>
        private void VerifyRecordAccessBeforeSave(long caseNodeId, string lockKey, out TaskGuide guide, out TaskGuideInstance taskGuideInstance)
        {
            if (lockKey != null)
            {
                DocumentEditorsHandler.VerifyDocumentKeyOwned(lockKey, CurrentUserInfo);
            }

            taskGuideInstance = new TaskGuideInstanceHandler().GetFromCaseNodeId(caseNodeId, true);
            // When the first lookup returns null, the guide is read again with Get and its second
            // argument set to true.
            guide = new TaskGuideHandler().GetNullable(taskGuideInstance.TaskGuideId, false);

            if (guide == null)
            {
                guide = new TaskGuideHandler().Get(taskGuideInstance.TaskGuideId, true);
            }

            CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Write);
            AssertCaseNotLocked(caseNodeId);
        }

        /// <summary>
        /// Without a recordGuid the value goes into a top-level field; with one, it becomes an
        /// UpdateAction on the row with that id, containing only this field.
        /// </summary>
        public void SaveField(long nodeId, string fieldName, Guid? recordGuid, object value, ExtensionRecordService.FieldAccessValidatorBase fieldAccessValidator, bool saveVariables = true)
        {
            var extensionRecord = new ExtensionRecord();
            List<PrivaVia.Product.F2.Common.Extensions.ExtensionListUpdateArgs.ListAction> actions = null;
            if (recordGuid == null)
            {
                extensionRecord = new ExtensionRecord
                {
                    [fieldName] = value
                };
            }
            else
            {
                extensionRecord = new ExtensionRecord();
                actions = new List<PrivaVia.Product.F2.Common.Extensions.ExtensionListUpdateArgs.ListAction>()
                {
                    new ExtensionListUpdateArgs.UpdateAction()
                    {
                        Row = new ExtensionRow(recordGuid.Value)
                        {
                            [fieldName] = value
                        }
                    }
                };
            }
            // With saveVariables false, only the field is written, through a new
            // ExtensionRecordService, and no variables are recalculated.
            if(saveVariables) SaveFieldsAndVariables(nodeId, extensionRecord, actions, fieldAccessValidator, TaskManagementService);
            else new ExtensionRecordService().UpdateAll(nodeId, ExtensionConstants.CaseInfoProcessName, extensionRecord, actions, fieldAccessValidator);
        }

        /// <summary>
        /// All save checks run before any data is written, so a failed check leaves the record
        /// untouched.
        /// </summary>
        public void SaveInfoFieldsData(SaveFieldsDataArgs args, ExtensionRecordService.FieldAccessValidatorBase fieldAccessValidator, TaskManagementService tms = null)
        {
            var caseNodeId = args.Data.NodeId;

            TaskGuide guide;
            TaskGuideInstance taskGuideInstance;

            VerifyRecordAccessBeforeSave(caseNodeId, args.LockKey, out guide, out taskGuideInstance);

            // Without a validator from the caller, a TaskGuideFieldAccessValidator is built from
            // the guide, the instance and the incoming record, and a task management service is
            // created for it if none was passed.
            if (fieldAccessValidator == null)
            {
                if (tms == null)
                    tms = new TaskManagementService();

                fieldAccessValidator = new TaskGuideFieldAccessValidator(tms, caseNodeId, taskGuideInstance.Id, guide, args.Data.Record);
            }

            SaveFieldsAndVariables(caseNodeId, args.Data.Record, args.ListActions, fieldAccessValidator, tms, guide);


        }

        /// <summary>
        /// Fields and list actions are written first; SaveVariables then puts the calculated values
        /// into the same fields record and calls UpdateAll again, so the incoming fields are sent a
        /// second time along with the variables.
        /// </summary>
        public void SaveFieldsAndVariables(long caseNodeId, ExtensionRecord fields, List<ExtensionListUpdateArgs.ListAction> listActions, ExtensionRecordService.FieldAccessValidatorBase fieldAccessValidator, TaskManagementService tms = null, TaskGuide taskGuide = null)
        {
            ExtensionRecordService.UpdateAll(caseNodeId, ExtensionConstants.CaseInfoProcessName, fields, listActions, fieldAccessValidator);
            SaveVariables(caseNodeId, fields, fieldAccessValidator, tms, taskGuide);
        }

        public void SaveVariables(long caseNodeId, ExtensionRecord fields, ExtensionRecordService.FieldAccessValidatorBase fieldAccessValidator, TaskManagementService tms = null, TaskGuide taskGuide = null, IReadOnlyList<VarDTO> varDTOs = null)
        {
            // Lazy, so the instance is only read by case node id when it is needed: when no guide
            // is passed in, and for the environment calculation.
            Lazy<TaskGuideInstance> taskGuideInstance = new Lazy<TaskGuideInstance>(() => new TaskGuideInstanceHandler().GetFromCaseNodeId(caseNodeId, false), true);

            // A case with no guide, neither passed in nor found through its instance, has no
            // variables to save.
            var taskGuideId = taskGuide?.Id ?? taskGuideInstance.Value?.TaskGuide_Id;
            if (taskGuideId == null)
                return;

            tms = tms ?? new TaskManagementService();
            varDTOs = varDTOs ?? tms.GetVarDTOs(taskGuideId.Value);

            // Only variables marked Saved are written, and with none the method returns before any
            // case or environment is loaded.
            var varsToSaveDTOs = varDTOs.Where(dto => dto.Saved);
            if (!varsToSaveDTOs.Any())
                return;

            var f2case = CaseService.Read(caseNodeId, true);

            taskGuide = taskGuide ?? new TaskGuideHandler().Get(taskGuideId.Value, false);
            var infoFieldsDef = GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);

            Logger.Debug($"Calculating and saving variables. Task guide={taskGuide.TaskGuideKey}. Case nodeid={caseNodeId}.");

            // All variable values are calculated with locking on, and with layout, anonymous
            // variables, search-template data and extended identifier data all turned off.
            var varCalculationEnvironment = tms.GetAllVarValuesWithEnvironment(
                f2case, taskGuideInstanceId: taskGuideInstance.Value.Id, taskGuide, newRecord: null,
               initialScope: null,
                excludeVarValues: false, includeLayout: false, includeAnonymousVariables: false,
                includeSearchTemplateData: false, includeExtendedIdentifierData: false,
                infoFields: infoFieldsDef,
                 useLock: true,
                 varDTOs: varDTOs
            );



            // The record-type to list-field mapping is only built when at least one saved variable
            // belongs to a record type.
            var listNames = varsToSaveDTOs.Any(v => v.RecordType != null) ? FieldsDataDTO.GetRecordTypeName2ListFieldNamesMapping(varCalculationEnvironment.FieldsDataDTO) : null;
            var listActions = new List<string>();
            foreach (var var in varsToSaveDTOs)
            {
                if (var.RecordType == null)
                {
                    // A global variable missing from the environment is logged and skipped, and
                    // the other variables are still saved.
                    if (!varCalculationEnvironment.GlobalCalculationEnvironment.ContainsKey(var.Name))
                    {
                        Logger.Warn($"Could not find value for global variable '{var.Name}' in global calculation environment when saving record variables.");
                        continue;
                    }
                    fields[var.Name] = varCalculationEnvironment.GlobalCalculationEnvironment[var.Name];
                    continue;
                }
                // A record variable is written into every list field whose rows use its record
                // type.
                foreach (var listFieldName in listNames[var.RecordType])
                {
                    var listContent = varCalculationEnvironment.GlobalCalculationEnvironment[listFieldName] as IEnumerable<Dictionary<string, object>>;
                    var list = varCalculationEnvironment.FieldsDataDTO.Data.Lists.FirstOrDefault(l => l.Name == listFieldName);
                    if (listContent == null || list == null)
                    {
                        Logger.Warn($"Could not read list value for field '{listFieldName}' when saving record variable '{var.Name}'.");
                        continue;
                    }

                    // Only lists whose calculated content has at least one record are marked for a
                    // row update below.
                    if (listContent.Count() > 0) // [DocumentFetchingModule.FetchCases] Apparently count will always be 0 when the variable is not used anywhere (which is the case inside of the input Search template) - so possible to use variables inside of the search template.
                        listActions.Add(listFieldName);

                    // Each calculated record is matched to a row of the DTO list by record id, and
                    // the variable's value is written into that row object.
                    foreach (var record in listContent)
                    {
                        // Populate the fields
                        var row = list.Rows.FirstOrDefault(r => r.Id.Equals(VarCalculation.GetRecordId(record)));
                        if (row == null)
                        {
                            Logger.Warn($"Could not find ExtensionRow with Id = '{VarCalculation.GetRecordId(record)}' for list field '{listFieldName}' when saving record variable '{var.Name}'.");
                            continue;
                        }
                        if (!record.ContainsKey(var.Name))
                        {
                            Logger.Warn($"Could not find value for record variable in record with Id = '{VarCalculation.GetRecordId(record)}' for list field '{listFieldName}' in global calculation environment when saving record variable '{var.Name}'.");
                            continue;

                        }
                        row[var.Name] = record[var.Name];
                    }
                }
            }

            // Copy data from sub-field lists to list items, using appropriate update actions
            var listUpdateActions = new List<ExtensionListUpdateArgs.ListAction>();
            // Every row of each marked list becomes an UpdateAction, so the variable values
            // written into those rows above are sent in one final update.
            foreach (var listFieldName in listActions)
            {
                foreach (var row in varCalculationEnvironment.FieldsDataDTO.Data.Lists.FirstOrDefault(l => l.Name == listFieldName).Rows)
                    listUpdateActions.Add(new ExtensionListUpdateArgs.UpdateAction { Row = row });
            }

            ExtensionRecordService.UpdateAll(caseNodeId, ExtensionConstants.CaseInfoProcessName, fields, listUpdateActions, fieldAccessValidator);
        }



        /// <summary>
        /// Returns the deserialized info fields and their xml, if any.
        /// </summary>
        /// <param name="infoFieldsXmlId"></param>
        /// <returns></returns>
        public (InfoFieldsDefinition, string) GetInfoFieldsWithXmlFromId(long? infoFieldsXmlId)
        {
            // A null id gives (null, null) without a database call.
            var xmlFieldsDefinition = infoFieldsXmlId != null ? InfoFieldsXmlHandler.Get(infoFieldsXmlId.Value) : null;
            return (DeserializeInfoFieldsXml(xmlFieldsDefinition?.Content), xmlFieldsDefinition?.Content);
        }

        public InfoFieldsDefinition GetInfoFieldsFromId(long? infoFieldsXmlId)
        {
            (var infoFieldsDef, var _) = GetInfoFieldsWithXmlFromId(infoFieldsXmlId);
            return infoFieldsDef;
        }

        public InfoFieldsDefinition GetInfoFieldsFromTaskGuideId(long taskGuideId)
        {
            // A guide id that matches no guide gives null rather than an exception.
            var taskGuide = new TaskGuideHandler().GetNullable(taskGuideId, false);
            if (taskGuide == null)
                return null;

            return GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);
        }

        /// <summary>
        /// A null case node id, or a case without a task guide, gives null.
        /// </summary>
        public InfoFieldsDefinition GetInfoFieldsFromCaseNodeId(long? caseNodeId)
        {
            if (caseNodeId == null)
                return null;

            TaskGuide tg = this.TaskManagementService.GetTaskGuideFromCaseNodeId(caseNodeId.Value);

            if (tg == null)
                return null;

            return GetInfoFieldsFromId(tg.InfoFieldsXml_Id);
        }

        public InfoFieldsDefinition GetInfoFieldsFromExtensionRecordId(long extensionRecordId)
        {
            // Read without an access check; only case-information records lead to a task guide,
            // and any other record gives null.
            var extensionRecord = new ExtensionRecordHandler().Get(extensionRecordId, false, AccessHandler.AccessCheckType.NoCheck);
            if (extensionRecord.Name != ExtensionConstants.CaseInfoProcessName)
                return null;

            TaskGuide tg = this.TaskManagementService.GetTaskGuideFromCaseNodeId(extensionRecord.NodeId);

            if (tg == null)
                return null;

            return GetInfoFieldsFromId(tg.InfoFieldsXml_Id);
        }

        /// <summary>
        /// Null XML gives null, and so does XML whose root does not deserialize to
        /// InfoFieldsDefinition, because of the as cast.
        /// </summary>
        private InfoFieldsDefinition DeserializeInfoFieldsXml(string xml)
        {
            if (xml == null)
                return null;

            // The serializer comes from a shared cache instead of being built for every call.
            XmlSerializer serializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(InfoFieldsDefinition));

            InfoFieldsDefinition taskGuideInfoFields;
            using (TextReader reader = new StringReader(xml))
            {
                taskGuideInfoFields = serializer.Deserialize(reader) as InfoFieldsDefinition;
            }
            return taskGuideInfoFields;
        }

        /// <summary>
        /// A null id gives null without a database call, the same way as the info-fields lookup.
        /// </summary>
        public TaskGuideSearchTemplatesDefinition GetSearchTemplatesFromId(long? seacrchTemplatesXmlId)
        {
            var xmlSearchTemplatesDefinition = seacrchTemplatesXmlId != null ? SearchTemplatesXmlHandler.Get(seacrchTemplatesXmlId.Value) : null;
            return DeserializeSearchTemplatesXml(xmlSearchTemplatesDefinition?.Content);
        }

        private TaskGuideSearchTemplatesDefinition DeserializeSearchTemplatesXml(string xml)
        {
            if (xml == null)
                return null;

            XmlSerializer serializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(TaskGuideSearchTemplatesDefinition));

            TaskGuideSearchTemplatesDefinition taskGuideSearchTemplates;
            using (TextReader reader = new StringReader(xml))
            {
                taskGuideSearchTemplates = serializer.Deserialize(reader) as TaskGuideSearchTemplatesDefinition;
            }
            return taskGuideSearchTemplates;
        }

        /// <summary>
        /// Returns the case from the access check, which GetFieldsData reuses instead of reading
        /// the case again.
        /// </summary>
        private F2Case CheckCaseAccess(long caseNodeId, CaseService.AccessTypeEnum access)
        {
            return CaseService.VerifyAccessToCase(caseNodeId, access);
        }

        private void AssertCaseNotLocked(long caseNodeId)
        {
            LockService.AssertNotLocked(caseNodeId);
        }

        /// <summary>
        /// Gets all the case fields nodesIds from the fieldDataRecord, populates these with data from the database, and returns these.
        /// </summary>
        /// <param name="fieldDataRecord"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public List<NavigationSimpleCase> BuildFieldDataCases(ExtensionRecordDTO fieldDataRecord, InfoFieldsDefinition def)
        {
            // A set, so a case named by several fields or rows is looked up only once.
            var caseNodeIds = new HashSet<long>();
            // A field is treated as a case field when its declared type is "case" in any letter
            // case.
            var declaredCaseFields = def.Fields.Where(d => d.Type?.ToLower() == "case").Select(d => d.Name).ToHashSet();

            GetCaseNodeIdsFromFieldData(fieldDataRecord.Record, declaredCaseFields, caseNodeIds);


            var lists = fieldDataRecord.Lists ?? new List<ExtensionListDTO>();
            foreach (var list in lists)
            {
                // Rows are checked against the case-typed members of each list's record type; an
                // unknown list contributes no ids.
                var recordInfoFields = GetRecordInfoFieldsForListField(list.Name, def);
                var declaredCaseFieldsRows = recordInfoFields.Where(d => d.Type?.ToLower() == "case").Select(d => d.Name).ToHashSet();

                foreach (var row in list.Rows)
                {
                    GetCaseNodeIdsFromFieldData(row, declaredCaseFieldsRows, caseNodeIds);
                }
            }

            var result = GetCasesFromCaseNodeIds(caseNodeIds);

            return result;
        }

        public void GetCaseNodeIdsFromFieldData(
            ExtensionRecord fieldDataRecord,
            HashSet<string> declaredCaseFields,
            HashSet<long> caseNodeIds)
        {
            var fields = fieldDataRecord.GetFields();

            // Only values already stored as long count, so a field holding 55L adds 55, while a
            // string "55" is ignored.
            fields.Where(f => f.Value is long && declaredCaseFields.Contains(f.Name)).DoForEach(f => caseNodeIds.Add((long)f.Value));

        }

        private List<NavigationSimpleCase> GetCasesFromCaseNodeIds(HashSet<long> caseNodeIds)
        {
            // Int32.MaxValue is used as the result limit, so no requested case is cut off by the
            // search size.
            var result = NavigationSimpleCaseHandler.SimpleCaseNodeIdSearch(caseNodeIds.ToList(), Int32.MaxValue, ExcludeClosedCasesIfFullCaseSemantics: false);

            // Ids the search did not return get placeholder cases with localized "No access"
            // texts, so with ids {1, 2, 3} and results 1 and 3, case 2 is added as a placeholder.
            if (caseNodeIds.Count != result.Count)
            {
                // Without 'flex search module: dossier/description' no results are returned for cases the user has not access to, although a
                // script had been setup to give the user Read rights on these cases.
                foreach (var el in caseNodeIds.Except(result.Select(c => c.NodeId)))
                {
                    result.Add(new NavigationSimpleCase(el, _("No access"), _("The case does not exist or you do not have access to it.")));
                    Logger.DebugFormat("No case returned by server for node id='" + el + "' specified by a case field in the task guide. " +
                        "The case does not exist or the user has no access to it.");
                }
            }

            return result;
        }

        private List<NavigationSimpleCase> AddFieldDataCasesFromCaseReferences(List<NavigationSimpleCase> fieldDataCases, List<FieldsDataDTO.CaseReferenceInfo> caseReferences, IDictionary<long, FieldsDataDTO.InfoFieldsReferenceInfo> infoFieldsReferences)
        {
            // Keyed by F2CaseId; only cases that have one are included.
            var casesWithExtensions = fieldDataCases
                .Where(c => c.F2CaseId.HasValue)
                .ToDictionary(c => c.F2CaseId.Value, c => c);

            var caseNodeIds = new HashSet<long>();

            foreach (var cr in caseReferences)
            {
                // Only references whose info-fields declarations were loaded are followed, and
                // only their case-typed declarations are read.
                if (cr.InfoFieldsId.HasValue && infoFieldsReferences.TryGetValue(cr.InfoFieldsId.Value, out var iff))
                {
                    foreach (var dcd in iff.DocumentAndCaseFieldDeclarations)
                    {
                        if (dcd.Type?.ToLower() == "case")
                        {
                            // The as cast turns a missing record or a non-long value into null,
                            // and such values are skipped.
                            var caseNodeId = cr.Data?.Record[dcd.Name] as long?;

                            // An id that is a key of casesWithExtensions is skipped; the set also
                            // removes repeats between references.
                            if (caseNodeId != null && !casesWithExtensions.ContainsKey(caseNodeId.Value))
                                caseNodeIds.Add(caseNodeId.Value);
                        }
                    }
                }
            }

            var newCases = GetCasesFromCaseNodeIds(caseNodeIds);

            // The new cases are appended to the list that was passed in, and that same list is
            // returned.
            fieldDataCases.AddRange(newCases);

            return fieldDataCases;
        }

        public (List<FieldsDataDTO.CaseReferenceInfo>, IDictionary<long, FieldsDataDTO.InfoFieldsReferenceInfo>) BuildCaseAndInfoFieldsReferences(List<NavigationSimpleCase> fieldDataCases, HashSet<long> knownInfoFieldsIds, HashSet<long>  casesWithReadAccess=null)
        {
            // Loads the record of each case along with the declarations of its guide;
            // caseReferences is keyed by node id.
            casesWithReadAccess = casesWithReadAccess ?? new HashSet<long>();
            var caseReferences = new Dictionary<long, FieldsDataDTO.CaseReferenceInfo>();
            var infoFieldsReferences = new Dictionary<long, FieldsDataDTO.InfoFieldsReferenceInfo>();
            foreach (var c in fieldDataCases)
            {
                ExtensionRecordDTO extensionRecordDTO = null;
                try
                {
                    // No lock is taken for referenced cases; the third argument is true only for
                    // cases listed in casesWithReadAccess.
                    extensionRecordDTO = ExtensionRecordService.GetCaseInfo(c.NodeId, false, casesWithReadAccess.Contains(c.NodeId),false);
                }
                catch (Exception ex) when(ex is AccessDeniedException or MissingResourceException)
                {
                    // User does not have access to the case or the case has been deleted.
                    Logger.Debug(
                        $"User has no access to case specified in case field (node id = {c.NodeId}). The fields on this case are not loaded.");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to load imported extension record for case node ID {c.NodeId}", ex);
                }

                TaskGuide guide = null;
                // The guide is only looked up when a record was loaded, so cases that cannot be
                // read get no InfoFieldsId.
                if (extensionRecordDTO != null)
                    guide = this.TaskManagementService.GetTaskGuideFromCaseNodeId(c.NodeId);

                // Declarations are built once for each info-fields id: not when the caller already
                // knows the id, and not when an earlier case in this loop already added it.
                if (guide?.InfoFieldsXml_Id != null && !knownInfoFieldsIds.Contains(guide.InfoFieldsXml_Id.Value) && !infoFieldsReferences.ContainsKey(guide.InfoFieldsXml_Id.Value))
                {
                    var infoFieldsDefinition = GetInfoFieldsFromId(guide.InfoFieldsXml_Id);

                    if (infoFieldsDefinition == null)
                    {
                        Logger.Error($"Task guide on case (node id = {c.NodeId}) has no persisted xml for info fields (InfoFieldsXml_Id=null). Might be fixed with EsdhAdm.");
                    }
                    else
                    {
                        // Only document and case declarations are kept, because the client needs
                        // only these to follow references from the referenced case.
                        var infoFields = infoFieldsDefinition.Fields
                            .Where(f => f.Type.ToLower() == "document" || f.Type.ToLower() == "case")
                            .Select(d => new FieldsDataDTO.FieldDeclaration
                            {
                                Name = d.Name,
                                Title = d.Title,
                                Type = d.Type,
                                MinLength =
                                    int.TryParse(d.StringLengthValidator?.Min, out int min) ? min : (int?)null,
                                MaxLength =
                                    int.TryParse(d.StringLengthValidator?.Max, out int max) ? max : (int?)null,
                                Regex = CreateRegexValidatorDTO(d, guide.TaskGuideKey, guide.Localize),
                                Writable = d.Writable?.GetExpression(),
                                LayoutOnly = d.LayoutOnly,
                                ItemVisible = new FieldsDataDTO.ItemVisible()
                                {
                                    Items = d.ItemVisible?.Items?.DefaultEmpty()
                                        .Select(i => new FieldsDataDTO.ItemVisible.Item()
                                        {
                                            Values = i.Values,
                                            Expr = i.GetExpression()
                                        })
                                        .ToArray(),
                                    DefaultItem = d.ItemVisible?.DefaultItem?.GetExpression(),
                                    All = d.ItemVisible?.All?.GetExpression()
                                }
                            })
                            .ToArray();

                        var iff = new FieldsDataDTO.InfoFieldsReferenceInfo
                        {
                            InfoFieldsId = guide.InfoFieldsXml_Id.Value,
                            DocumentAndCaseFieldDeclarations = infoFields
                        };
                        infoFieldsReferences.Add(guide.InfoFieldsXml_Id.Value, iff);
                    }
                }


                // The referenced record gets the same predefined case values as the main record in
                // GetFieldsData.
                if (extensionRecordDTO != null)
                    PredefinedEnvironmentFactory.AddCaseFields(c.NodeId, taskGuideKey: guide?.TaskGuideKey, (id, value) => extensionRecordDTO.Record[id] = value);

                var caseEntry = new FieldsDataDTO.CaseReferenceInfo()
                {
                    CaseNodeId = c.NodeId,
                    InfoFieldsId = guide?.InfoFieldsXml_Id,
                    Data = extensionRecordDTO
                };

                caseReferences.Add(c.NodeId, caseEntry);

            }

            // Returns the references in insertion order and the declarations keyed by info-fields
            // id.
            return (caseReferences.Values.ToList(), infoFieldsReferences);
        }

        // Returns a list of the ExtensionRecord field definitions on a record values type from a case record type field difinition.
        private List<InfoFieldDefinition> GetRecordInfoFieldsForListField(string listFieldName, InfoFieldsDefinition def)
        {
            // Follows field name to list type, then to record type, then to members, so for a
            // field "Parties" of a list type whose rows use record "Party" the result is Party's
            // members; any missing link gives an empty list.
            string listType = def.FieldLookup.ContainsKey(listFieldName)
                ? def.FieldLookup[listFieldName]?.Type
                : null;

            if (listType == null)
                return new List<InfoFieldDefinition>();

            var listTypeDef = def.GetListTypeFromListTypeName(listType);
            if (listTypeDef == null)
                return new List<InfoFieldDefinition>();

            var recordInfo = def.GetRecordType(listTypeDef?.RecordType);
            var recordInfoFields = recordInfo?.Members?.Select(m => (InfoFieldDefinition)m)?.ToList()
                ?? new List<InfoFieldDefinition>();

            return recordInfoFields;
        }

        /// <summary>
        /// Two records count as equal when they belong to the same node; the content of the records
        /// is not compared.
        /// </summary>
        public class ExtensionRecordDTOComparer : EqualityComparer<ExtensionRecordDTO>
        {
            public override bool Equals(ExtensionRecordDTO x, ExtensionRecordDTO y) => x.NodeId == y.NodeId;

            public override int GetHashCode(ExtensionRecordDTO obj) => obj.NodeId.GetHashCode();
        }
    }
}
