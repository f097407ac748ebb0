/*
 * Holds a task guide form as a database row, built either empty by the mapper or from parsed
 * definitions. CreateDocuments loads the form's documents from the database and the case's
 * "CaseInfo" extension record, or works on a given list row. It checks and clears every target
 * document field, then creates documents from templates or copies them into the dossier. It builds
 * merge data once while impersonating the current user and writes the new node ids into the target
 * fields. Node access lookup is refreshed whenever anything was created, and the fields are saved
 * only when a created document was linked to a target field. The result lists the created nodes
 * and the changed fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using log4net;

using CuttingEdge.Conditions;

using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Cabinet.Server.Server.Extensions;
using LocalizeFormatDelegate = PrivaVia.Utility.LocalizeFormatDelegate;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideForm")]
    public class Form
    {
        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        protected EsdhUserInfo CurrentUserInfo => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(Form));
        private static LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        /// <summary>
        /// Filled only by RegisterForeignKeys from Guide.
        /// </summary>
        public long TaskGuide_Id { get; protected set; }


        public string FormKey { get; protected set; }
        public ItemActivationType Activation { get; protected set; }
        public bool IncludeSearchTemplates { get; protected set; }

        /// <summary>
        /// Not stored; RegisterTaskGuide must set it before RegisterForeignKeys, which otherwise
        /// throws on the null Guide.
        /// </summary>
        [Mapping(Field.Ignored)]
        public IHaveTaskGuideId Guide { get; protected set; }

        /// <summary>
        /// Only filled by the parsing constructor; CreateDocuments ignores it and reads the form
        /// documents from the database by Id.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<FormDocument> FormDocuments { get; set; }

        public Form(){}
        
        // This is the Form constructor called from the TaskGuideParser when deserializing the taskguides
        public Form(string formKey, ItemActivationType activation, bool includeSearchTemplates, List<FormDocumentDefinition> documents, UserInfo currentUser)
        {
            // currentUser is only checked, never stored; a null documents list gives an empty
            // FormDocuments.
            Condition.Requires(formKey, "formKey").IsNotNullOrEmpty();
            Condition.Requires(currentUser,"currentUser").IsNotNull();
            
            FormKey = formKey;
            Activation = activation;
            IncludeSearchTemplates = includeSearchTemplates;
            FormDocuments = documents == null ? new List<FormDocument>() : documents.Select(d => new FormDocument(d.Title, d.DocumentKey, d.SourceDataField, d.TargetDataField, d.Enabled)).ToList();
        }

        public void RegisterForeignKeys()
        {
            TaskGuide_Id = Guide.Id;
        }

        public void RegisterTaskGuide(TaskGuide guide)
        {
            Guide = guide;
        }

        /// <summary>
        /// A non-null record means the documents belong to one list row; a null record means they
        /// belong to the case record itself.
        /// </summary>
        public CreateFormDocumentsResult CreateDocuments(long dossierNodeId, ExtensionRow record, Hashtable caseMergeData, TaskGuideInstance taskGuideInstance, Lazy<IReadOnlyDictionary<string, object>> lazyPromotedCalculationEnvironment)
        {
            var caseNodeId = taskGuideInstance.CaseNodeId;
            var documentHandler = new FormDocumentHandler();
            var extensionRecordService = new ExtensionRecordService(); // Used for direct db updates to document type parameters, if any has match config is specified
            var formDocuments = documentHandler.GetFromFormId(this.Id);

            var createdNodes = new List<long>();
            var changedDocumentFields = new List<CreateFormDocumentsResult.ChangedDocumentField>();

            var extTextMergeSettings = new TextMergeSettings
            {
                DoHtmlEscapeValues = false,
                DoHtmlUnescapeCode = false,
                EmbedErrorMessages = true,
                ExtraFunctions = null,
                NullValuesAsEmptyString = true,
                DefaultDateFormat = "d"

            };
            // Shallow copy, so setting "documenttitle" below does not change the caller's merge
            // data.
            var currentFormDocumentMergeData = (Hashtable)caseMergeData.Clone();

            ExtensionRecord currentRecord = null;

            ExtensionRecord resetRecord = null;

            ExtensionRecordDTO caseExtensionRecord = null;

            bool anyCreatedDocuments = false;

            Guid? recordId = null;

            // Always get the record. This ensures we can resolve the document
            // fields in formDocuments when replacing existing documents.
            caseExtensionRecord = extensionRecordService.Get(caseNodeId, "CaseInfo", false, true, false, true);
            // With a row, the row is updated and its id reported, while resetRecord keeps the case
            // record for the access validator.
            if (record != null) {
                resetRecord = caseExtensionRecord.Record;
                currentRecord = record;
                recordId = record.Id;
            } else {
                currentRecord = caseExtensionRecord.Record;
            }

            var globalIdentifiers = new TaskManagementService().GetIdentifierDeclarations(taskGuideInstance, currentRecord as ExtensionRow);

            // Every non-empty target field must be a local property of document type, or the whole
            // call fails with EvaluationException before any document is created.
            foreach (var docField in formDocuments.Select(fd => fd.TargetDataField)) {
                if (string.IsNullOrEmpty(docField)) continue;
                if (globalIdentifiers.GetProperty(docField).Type.BaseType != ExpressionType.TypeId.Document)
                    throw new EvaluationException($"TargetDataField '{docField}' in form '{FormKey}' is not of type document.");
                if (!globalIdentifiers.IsLocalProperty(docField))
                    throw new EvaluationException($"TargetDataField '{docField}' in form '{FormKey}' is a global property, which is not allowed in list tasks.");
                // reset document fields
                currentRecord[docField] = null;
            }
            // Get documentmergedata impersonated on the user to ensure user has read access
            var documentMergeDataBuilder = DocHandler.GetDefaultDocumentMergeDataBuilder(CurrentUserInfo, includeSearchTemplates: IncludeSearchTemplates);
            var impersonatedDossier = CurrentUser.Session.Impersonate(new EsdhUserInfo(CurrentUserInfo, RolePrivilegeHandler.HasPrivilege), () => new F2.F2DossierHandler().Read(dossierNodeId));
            // Position is turned into a scope index by subtracting one; for example, row Position
            // 3 gives index 2.
            PrivaVia.Product.F2.Common.TaskManagement.RecordScopeSpecifier recordScope = record == null ? null : new PrivaVia.Product.F2.Common.TaskManagement.RecordScopeSpecifier(record.Name, record.Position - 1);
            // Built once and returned for every template through preMergeFunctionNoThrow, whose
            // arguments are ignored.
            var documentMergeData = documentMergeDataBuilder(impersonatedDossier, recordScope);
            try
            {
                foreach (var formDocument in formDocuments)
                {
                    var templateDocuments = formDocument.GetTemplateDocuments(lazyPromotedCalculationEnvironment, caseNodeId, FormKey, caseExtensionRecord, record);

                    var createdFromTemplateNodes = new List<long>();
                    
                    foreach (var templateDocument in templateDocuments)
                    {
                        string title;
                        // The title template is merged with "documenttitle" set to the template's
                        // own title; the key is overwritten for each template.
                        if (formDocument.DocumentTitle != null)
                        {
                            currentFormDocumentMergeData["documenttitle"] = templateDocument.Title;
                            title = TextMerge.Merge(formDocument.DocumentTitle, currentFormDocumentMergeData, extTextMergeSettings);
                        } else
                            title = templateDocument.Title;

                        long? createdFromTemplateNode;
                        // A template path means a merged creation; otherwise the document is
                        // copied and only its title is changed.
                        if (formDocument.TemplateDocument_Path != null)
                        {
                            createdFromTemplateNode = DocHandler.CreateDocumentFromTemplate(dossierNodeId, title, templateDocument.NodeId, CurrentUserInfo, recordScope: recordScope, preMergeFunctionNoThrow: (d, r) => documentMergeData);
                
                        }
                        else
                        {
                            // Used for Editor templates 
                            createdFromTemplateNode = DocHandler.CopyDocumentToNode(templateDocument, dossierNodeId, CurrentUserInfo);
                            var createdFromTemplate = DocHandler.GetDocumentInfo(createdFromTemplateNode.Value, -1, CurrentUserInfo);
                            createdFromTemplate.Title = title;
                            DocHandler.UpdateDocument(createdFromTemplate, false, CurrentUserInfo);
                        }
                        // A template creation that returns no node is left out of both lists and
                        // of the field value.
                        if (createdFromTemplateNode.HasValue)
                        {
                            createdNodes.Add(createdFromTemplateNode.Value);
                            createdFromTemplateNodes.Add(createdFromTemplateNode.Value);
                        }

                    }

                    // Ids are joined with commas and appended to the field. For example, nodes 101
                    // and 102 give "101,102", and a later form document with the same field that
                    // creates 103 gives "101,102,103". Such documents share one
                    // ChangedDocumentField.
                    if (createdFromTemplateNodes.Any() && formDocument.TargetDataField != null)
                    {
                        anyCreatedDocuments = true;
                        if (currentRecord[formDocument.TargetDataField] == null)
                            currentRecord[formDocument.TargetDataField] = String.Join(",", createdFromTemplateNodes);
                        else
                            currentRecord[formDocument.TargetDataField] = currentRecord[formDocument.TargetDataField]?.ToString() + "," + String.Join(",", createdFromTemplateNodes);

                        // Document info is fetched only for the nodes created for this form
                        // document.
                        var listViewDocuments = createdFromTemplateNodes.Select(nodeId => DocHandler.GetDocumentInfo(nodeId, -1, CurrentUserInfo, true)).ToList();

                        var existingChangedDocumentField = changedDocumentFields.FirstOrDefault(cf => cf.Name == formDocument.TargetDataField);
                        if (existingChangedDocumentField != null)
                        {
                            existingChangedDocumentField.Value = (string)currentRecord[formDocument.TargetDataField];
                            foreach (var doc in listViewDocuments)
                                existingChangedDocumentField.Documents.Add(doc);
                        }
                        else
                        {
                            changedDocumentFields.Add(new CreateFormDocumentsResult.ChangedDocumentField(formDocument.TargetDataField, (string)currentRecord[formDocument.TargetDataField], recordId, listViewDocuments));
                        }
                    }
                }
            }
            finally
            {
                // Runs even if a later template fails, so nodes that were already created still
                // get their access lookup set.
                if (createdNodes.Any())
                {
                    // One of the createdNodes may be a new merge result with parameters, so it will not be processed in the first phase, only in the second
                    AccessHandler.SetNodeAccessLookup(impersonatedDossier.NodeId);
                }
            }
            // Documents without a target field never trigger a save.
            if (anyCreatedDocuments)
            {
                var taskGuideHandler = new TaskGuideHandler();
                var taskGuideFieldsService = new TaskGuideFieldsService();
                var taskManagementService = new TaskManagementService();
                var taskguide = taskGuideHandler.Get(TaskGuide_Id);

                // For a row, the validator is given the case record rather than the row.
                var taskGuideFieldAccessValidator = new TaskGuideFieldAccessValidator(taskManagementService, caseNodeId,  taskGuideInstance.Id, taskguide, resetRecord ?? currentRecord);


                // For a row, the updated row replaces the stored one in its list before the case
                // variables are saved; otherwise the case record's fields and variables are saved
                // together.
                if  (record != null) {
                    var actions = new List<ExtensionListUpdateArgs.ListAction> { new ExtensionListUpdateArgs.ReplaceAction { Row = (ExtensionRow)currentRecord } };
                    extensionRecordService.UpdateLists(new ExtensionListUpdateArgs { Actions = actions, ExtensionId = caseExtensionRecord.Id }, caseExtensionRecord, taskGuideFieldAccessValidator);
                    taskGuideFieldsService.SaveVariables(caseNodeId, caseExtensionRecord.Record, taskGuideFieldAccessValidator, taskManagementService, taskguide);
                } else {
                    taskGuideFieldsService.SaveFieldsAndVariables(caseNodeId, currentRecord, null, taskGuideFieldAccessValidator,  taskManagementService, taskguide);
                }

            }

            var createMemberDocumentsResult = new CreateFormDocumentsResult(createdNodes, changedDocumentFields);
            return createMemberDocumentsResult;
        }
    }
}
