/*
 * Gathers the documents configured on a task, either copying them into a dossier node together
 * with merge data for each copy, or describing them as DTOs for display. Each TaskDocument is
 * handled by one of three branches, always tried in the same order: a data field holding
 * comma-separated node ids, a template external id, or an item key pointing at list-Matter dynamic
 * data; a document with none of these throws NotImplementedException. Data field names of the form
 * "list.property" are recognised by two IsListPrefixedProperty overloads, one checking the
 * promoted calculation environment and one checking the case's extension record lists. When the
 * environment lacks a field, BackwardsCompatibilitySupport reads it from the extension record
 * instead, and creating it causes a warning to be logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PrivaVia.Product.F2.Common;
using log4net;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Product.F2.Common.Extensions;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Server;
using PrivaVia.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using Castle.Windsor;
using PrivaVia.Linq;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Xml.Linq;
using log4net.Core;
using Newtonsoft.Json.Linq;
using System.Collections;
using PrivaVia.Product.F2.Common.CurrentUser;
using System.Data;
using DocumentFormat.OpenXml.Office.CoverPageProps;
using PrivaVia.PdfSharp;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Cabinet.Server.Server.Instance;
using PrivaVia.Castle;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Utility
{
    public static class TaskGuideDocumentUtility
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuideDocumentUtility));


        /// <summary>
        /// Create documents by attaching them to the dossier and return the document result sets with the node ids
        /// </summary>
        /// <param name="recordGuid">
        /// The guid of the record that was used as data source in the most recent edit of the current SelfService task. <c>null</c> when the task has no DataSourceRecordType.
        /// </param>
        public static List<(string Title, DocumentResultSet DocumentResult)> CreateDocumentsAndAddToDossier(Guid? recordGuid, TaskGuideInstance taskGuideInstance, Lazy<IReadOnlyDictionary<string, object>> lazyPromotedCalculationEnvironment, long dossierNodeId, List<TaskDocument> documents, out List<Hashtable> docsData)
        {
            var caseNodeId = taskGuideInstance.CaseNodeId;
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var mergeDataExtractor = new DocumentMergeDataExtractor();
            // Created only when some data field cannot be resolved from the promoted environment;
            // IsValueCreated is checked after the loop so the warning is logged once per call,
            // however many documents needed it.
            var backwardsCompatibilitySupport = new Lazy<BackwardsCompatibilitySupport>(() => new BackwardsCompatibilitySupport(caseNodeId));

            // Assigned before the loop so the out parameter is set even for an empty documents
            // list; it later receives one Hashtable per result set, in the same order as the
            // returned list.
            docsData = new List<Hashtable>();
            var docSets = new List<(string Title, DocumentResultSet DocumentResult)>();
            foreach (var taskDoc in documents)
            {
                // The value returned from PDF document generation always has a value, can add doc directly
                var resultSet = new DocumentResultSet { Name = taskDoc.Name };
                // The result set is added before it is filled, so a task document that yields
                // nothing, or is skipped by the continue in the item key branch, still appears in
                // the returned list and in docsData with no documents.
                docSets.Add((taskDoc.Title, resultSet));

                if (taskDoc.DataField != null)
                {
                    // Get the ids from field values in document
                    var listName = default(string);

                    // For "Persons.Files" where "Persons" holds an enumerable in the environment,
                    // this returns true with listName "Persons" and propertyName "Files"; for a
                    // plain "Files" it returns false with propertyName "Files".
                    var isListPrefixedProperty = IsListPrefixedProperty(taskDoc.DataField, lazyPromotedCalculationEnvironment, out listName, out var propertyName);

                    List<string> ids = null;

                    // A plain field whose value is a string gives one entry; a list of
                    // dictionaries gives one entry per row; anything else, including a
                    // list-prefixed field whose value is some other enumerable, falls back to
                    // reading the extension record.
                    if (!isListPrefixedProperty && lazyPromotedCalculationEnvironment.Value.TryGetValue(propertyName, out var val) && val is string idsString)
                        ids = new List<string> { idsString };
                    else if (isListPrefixedProperty && lazyPromotedCalculationEnvironment.Value.TryGetValue(listName, out var listVal) && listVal is List<Dictionary<string, object>> list)
                    {
                        // A row without a string value contributes "" so that later entries keep
                        // their row positions for ListIndex.
                        ids = list.Select(r => r.TryGetValue(propertyName, out var val) && val is string str ? str : "").ToList();
                    }
                    else
                    {
                        // Missing in case of backwards compatibility support:
                        ids = backwardsCompatibilitySupport.Value.Extract(taskDoc);
                    }

                    // Counts list entries, not documents: every document from the same row shares
                    // one ListIndex. For entries "12,13" and "" both documents get index 0 and
                    // ListLength ends at 2.
                    var index = 0;
                    foreach (var idsEntry in ids ?? new List<string>())
                    {
                        // An entry may hold several comma-separated node ids. Tokens that do not
                        // parse as long, including the "" of an empty row, are skipped, as are ids
                        // whose document info comes back null.
                        var ids2 = idsEntry.Split(',');
                        foreach (var id in ids2)
                        {
                            long nodeId;
                            if (!long.TryParse(id, out nodeId))
                                continue;

                            var doc = DocHandler.GetDocumentInfo(nodeId, -1, currentUserInfo, false);
                            if (doc == null)
                                continue;
                            // The DocumentResult keeps the source document for its title and file
                            // extension but records the node id of the copy in the dossier.
                            var addedNodeId = DocHandler.CopyDocumentToNodeInternal(doc, dossierNodeId, true, currentUserInfo, NodeHandler.DocumentInsertPosition.Bottom, false);

                            resultSet.Documents.Add(new DocumentResult(doc, addedNodeId, taskDoc.ShowPDF, isListPrefixedProperty ? (int?)index : null));

                        }

                        index++;
                    }

                    // ListLength counts all list entries, including rows that produced no
                    // documents.
                    if (isListPrefixedProperty)
                        resultSet.ListLength = index;
                }
                else if (taskDoc.TemplateExternalId != null)
                {
                    // Create document from template
                    var docNodeId = DocHandler.CreateDocumentFromTemplate(dossierNodeId, taskDoc.Title, taskDoc.GetTemplateNodeId(), currentUserInfo, NodeHandler.DocumentInsertPosition.Bottom, null, null, false, DocHandler.TemplateMergeErrorHandlingType.Ignore, null, null, null, true);

                    // When template creation returns no node id the result set for this document
                    // stays empty.
                    if (docNodeId.HasValue)
                    {
                        var doc = DocHandler.GetDocumentInfo(docNodeId.Value, -1, currentUserInfo, true);
                        resultSet.Documents.Add(new DocumentResult(doc, docNodeId.Value, taskDoc.ShowPDF, null));
                    }
                }
                else if (taskDoc.ItemKey != null)
                {
                    // The dynamic list data is keyed by record guid, with Guid.Empty as the key
                    // for an entry not tied to a record.
                    var listDataDict = new TaskDynamicListDataHandler().LoadDynamicListData<MatterDynamicListData>(taskGuideInstance.Id, taskDoc.ItemKey);
                    var hasRecordGuid = recordGuid.HasValue;
                    // True when there is no Guid.Empty entry, so matter data exists only per
                    // record and a record guid is needed to pick one.
                    var hasGlobalMatterData = !listDataDict.ContainsKey(Guid.Empty);

                    // Without a record guid no per-record entry can be chosen, so the error is
                    // logged and the document is skipped, leaving its result set empty.
                    if (hasGlobalMatterData && !hasRecordGuid)
                    {
                        Logger.Error($"Unexpected state when creating documents for SelfService reply process: A SelfService task in case with nodeid={caseNodeId} and task guide key={taskGuideInstance.TaskGuideKey} has no DataSource but it uses Document with ItemKey={taskDoc.ItemKey} of a list-Matter task. This is not allowed.");
                        continue;
                    }

                    // Create copies of documents from node linked to item state action in a list-Matter
                    var listMatterData = !hasGlobalMatterData ? listDataDict[Guid.Empty] as MatterDynamicListData : (listDataDict.TryGetValue(recordGuid ?? Guid.Empty, out var data) ? data as MatterDynamicListData : null);
                    // listMatterData is the Guid.Empty entry when present, otherwise the entry for
                    // recordGuid; a missing entry, a failed cast or a matter without an active
                    // dossier leaves the result set empty.
                    if (listMatterData != null && listMatterData.ActiveDossierNodeId.HasValue)
                    {
                        // NOTE: Only docs directly in dossier for now, should possibly introduce non-recursive "CopyDocumentsToNode" similar to "CopyDocumentToNodeInternal" that takes nodeid instead of doc as input
                        var stateDocuments = DocHandler.GetNoneHiddenChildrenDocuments(listMatterData.ActiveDossierNodeId.Value, false, currentUserInfo);
                        // Only non-hidden documents directly under the matter's active dossier are
                        // copied, one DocumentResult per copy.
                        foreach (var stateDoc in stateDocuments)
                        {
                            var addedNodeId = DocHandler.CopyDocumentToNodeInternal(stateDoc, dossierNodeId, true, currentUserInfo, NodeHandler.DocumentInsertPosition.Bottom, false);
                            resultSet.Documents.Add(new DocumentResult(stateDoc, addedNodeId, taskDoc.ShowPDF, null));
                        }
                    }
                }
                else
                    throw new NotImplementedException();
            }

            // A single warning per call, logged only if at least one document needed the extension
            // record fallback.
            if(backwardsCompatibilitySupport.IsValueCreated)
                Logger.Warn($"SelfService task on case with NodeId='{taskGuideInstance.CaseNodeId}' uses unknown fields in Document.FieldName. Values have been read directly from ExtensionRecord (backwards compatibility support).");

            var docCount = 0;
            // The limit applies across all result sets together, not to each one.
            int maxNumberOfDocuments = TaskManagementAppSettings.MaxDocuments;

            foreach ((var title, DocumentResultSet resultSet) in docSets)
            {
                Hashtable resultSetData = new Hashtable();
                List<Hashtable> resultSetDatalist = new List<Hashtable>();
                resultSetData.Add("title", HtmlUtil.HtmlEscapeAndEncodeNonAsciiCharacters(title));
                resultSetData.Add("documents", resultSetDatalist);
                docsData.Add(resultSetData);
                foreach (var resultDoc in resultSet.Documents)
                {
                    // Post-increment makes the check strict: with a maximum of 3, the fourth
                    // document sees docCount 3, 3 < 3 is false, and the exception is thrown. The
                    // check runs only after all copying in the loop above has finished.
                    if (!(docCount++ < maxNumberOfDocuments))
                        throw new ValidationException(FileLocalizer.Default.Localize("The maximum allowed number of documents to attach ({0}) has been exceeded - cannot execute task.", maxNumberOfDocuments));

                    // Merge data is read from the copied node, so each Hashtable describes the
                    // document now in the dossier.
                    var doc = DocHandler.GetDocumentInfo(resultDoc.NodeId, -1, currentUserInfo, false);
                    var dataFromDoc = mergeDataExtractor.ExtractMergeData(doc, true);
                    resultSetDatalist.Add(dataFromDoc);
                }
            }

            return docSets;
        }

        /// <summary>
        /// Converts task documents to DTO objects.
        /// </summary>
        public static TaskDocumentsDTO TaskDocumentsToDTO(long caseNodeId, long taskGuideInstanceId, List<TaskDocument> documents, Task task, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, Lazy<ExtensionRecordDTO> lazyExtensionRecordDTO)
        {
            // SelectMany flattens the output because one task document can yield zero, one or
            // several DTOs, for example one per data source record or one per list row.
            return new TaskDocumentsDTO
            {
                TaskDocuments = documents.SelectMany(taskDocument => CreateTaskDocumentDTOs(caseNodeId, taskGuideInstanceId, taskDocument, lazyVarCalculationEnvironment, lazyExtensionRecordDTO, infoFields, task)).ToList()
            };
        }

        /// <summary>
        /// Fallback for data fields that are not in the promoted calculation environment, reading
        /// node id strings straight from the case's extension record and its lists.
        /// </summary>
        public class BackwardsCompatibilitySupport
        {
            private ExtensionRecordService ers;
            private Lazy<ExtensionRecordDTO> caseInfoLazy;
            
            public BackwardsCompatibilitySupport(long caseNodeId)
            {
                this.ers = new ExtensionRecordService();
                // The case info is fetched at most once per instance, at the first Extract that
                // needs it.
                this.caseInfoLazy = new Lazy<ExtensionRecordDTO>(() => ers.GetCaseInfo(caseNodeId, false, false, false));
            }
            
            public List<string> Extract(TaskDocument doc)
            {
                // Get the ids from field values in document
                var listName = default(string);
                // Uses the overload that checks the record's lists, not the calculation
                // environment.
                var isListPrefixedProperty = TaskGuideDocumentUtility.IsListPrefixedProperty(doc, caseInfoLazy, out listName, out var propertyName);

                var ids = new List<string>(); // list or comma seperated ids


                // A plain field that is missing or not a string yields an empty list, so the
                // document gets no entries.
                if (!isListPrefixedProperty && caseInfoLazy.Value.Record[propertyName] is string idsString2)
                    ids.Add(idsString2);

                else if (isListPrefixedProperty)
                {
                    // Each row adds one entry, "" when the row has no string value, keeping
                    // positions aligned with list rows as in the environment branch.
                    var rows = ers.GetList(caseInfoLazy.Value.Id, listName, true, true, true).Rows;
                    if (rows != null)
                    {
                        foreach (var list in rows)
                        {
                            if (list[propertyName] is string idsString3)
                                ids.Add(idsString3);
                            else
                                ids.Add("");
                        }
                    }
                }

                return ids;
            }
        }

        /// <summary>
        /// Exactly one dot is required: "a.b.c" splits into three parts and stays a plain name.
        /// When the list part is absent from the environment or not enumerable, false is returned
        /// but listName and propertyName keep the split values, so callers then look up only the
        /// part after the dot. A string value counts as enumerable here.
        /// </summary>
        private static bool IsListPrefixedProperty(string dataField, Lazy<IReadOnlyDictionary<string, object>> lazyPromotedCalculationEnvironment, out string listName, out string propertyName)
        {
            listName = null;
            propertyName = dataField;
            if (propertyName.Contains(".") && propertyName.Split('.').Count() == 2)
            {
                listName = propertyName.Split('.').First();
                propertyName = propertyName.Split('.').Last();

                object listObj1;
                if (lazyPromotedCalculationEnvironment.Value.TryGetValue(listName, out listObj1))
                {
                    return listObj1 is System.Collections.IEnumerable;
                }
            }

            return false;
        }

        /// <summary>
        /// Same splitting rules as the environment overload, but the list part must match the name
        /// of one of the case record's lists; on a miss the split names are likewise left in the
        /// out parameters.
        /// </summary>
        private static bool IsListPrefixedProperty(TaskDocument doc, Lazy<ExtensionRecordDTO> caseInfoLazy, out string listName, out string propertyName)
        {
            listName = null;
            propertyName = doc.DataField;
            if (propertyName.Contains(".") && propertyName.Split('.').Count() == 2)
            {
                listName = propertyName.Split('.').First();
                propertyName = propertyName.Split('.').Last();

                {
                    var tmpListName = listName;
                    if (caseInfoLazy.Value.Record.GetLists().Any(l => l.Name == tmpListName))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for an id that does not parse or a node without document info, so callers
        /// can filter it out. An unreadable node returns a placeholder marked NoAccess without
        /// fetching its document info.
        /// </summary>
        private static TaskGuideDocumentInfo CreateDocumentInfo(string id, long caseNodeId, EsdhUserInfo currentUserInfo, string dataField)
        {
            long nodeId;
            if (!long.TryParse(id, out nodeId))
            {
                Logger.Error($"Error in format of document record field named '{dataField}' in case with nodeId '{caseNodeId}'. Skipping document in selfservice task.");
                return null;
            }

            if (!AccessHandler.AccessRightRead(nodeId, currentUserInfo.StaffId))
                return new TaskGuideDocumentInfo { Title = FileLocalizer.Default.Localize("Dossier without access"), NodeId = nodeId, NoAccess = true };

            var doc = DocHandler.GetDocumentInfo(nodeId, -1, currentUserInfo, false);
            if (doc == null)
                return null;

            return new TaskGuideDocumentInfo { NodeId = nodeId, Title = doc.Title, PdfStatus = doc.PdfStatus, DossierNodeId = doc.parentId, LastUpdated = null, IsDossierDocument = doc.F2DocumentType == F2DocumentType.DossierDocument };
        }

        /// <summary>
        /// Uses the same branch order as CreateDocumentsAndAddToDossier; data source ids are
        /// computed only for the item key branch.
        /// </summary>
        private static IEnumerable<TaskDocumentDTO> CreateTaskDocumentDTOs(long caseNodeId, long taskGuideInstanceId, TaskDocument taskDocument, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, Lazy<ExtensionRecordDTO> lazyExtensionRecordDTO, InfoFieldsDefinition infoFields, Task task)
        {
            if (taskDocument.DataField != null)
                return TaskDocumentDTOFromDataField(caseNodeId, taskDocument, lazyExtensionRecordDTO, infoFields, task);
            else if (taskDocument.TemplateExternalId != null)
                return TaskDocumentDTOFromTemplate(taskDocument);
            else if (taskDocument.ItemKey != null)
                return TaskDocumentDTOFromItemKey(taskGuideInstanceId, taskDocument, task.GetDataSourceIds(lazyVarCalculationEnvironment));
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// An iterator, so nothing here runs until the result is enumerated, which
        /// TaskDocumentsToDTO does through ToList.
        /// </summary>
        private static IEnumerable<TaskDocumentDTO> TaskDocumentDTOFromDataField(long caseNodeId, TaskDocument taskDocument, Lazy<ExtensionRecordDTO> caseInfoLazy, InfoFieldsDefinition infoFields, Task task)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            var isListPrefixedProperty = IsListPrefixedProperty(taskDocument, caseInfoLazy, out var listName, out var propertyName);

            if (!isListPrefixedProperty)
            {
                // Resolve source(s) of data from task (parameter/datasource)
                var sources = default(IEnumerable<(Guid RecordGuid, object FieldValue)>);
                // The data source is used only when its record type has a member named exactly
                // like the whole data field; otherwise the case record is read below.
                if (task.HasDataSource && infoFields.GetRecordTypeFromRecordName(task.DataSourceRecordType).Members.Any(m => m.Name == taskDocument.DataField))
                {
                    sources = task.GetFieldValuesFromDataSource(taskDocument.DataField);
                }

                // NOTE: Perhaps this node lookup for task with data source is not from data source (e.g. read-only task), if so, task.GetCaseNodeId() could be used
                if (sources == null)
                {
                    // The fallback is a single source with Guid.Empty as its record guid.
                    sources = (Guid.Empty, caseInfoLazy.Value.Record[taskDocument.DataField]).AsSingleton();
                }

                foreach (var source in sources)
                {
                    // A value that is not a string, or an empty string, gives an empty Documents
                    // list rather than null. Example: "12,x" gives one entry for node 12 if it has
                    // document info, and "x" is logged and dropped.
                    var fieldValue = source.FieldValue as string;
                    yield return new DataFieldTaskDocumentDTO
                    {
                        RecordGuid = source.RecordGuid,
                        Title = taskDocument.Title,
                        DataFieldName = taskDocument.DataField,
                        Documents = (string.IsNullOrEmpty(fieldValue) ? null : fieldValue.Split(',').Select(id => CreateDocumentInfo(id, caseNodeId, currentUserInfo, taskDocument.DataField)).Where(r => r != null).ToList()) ?? new List<TaskGuideDocumentInfo>()
                    };
                }
            }
            else
            {
                // Looks the list up in Lists, while IsListPrefixedProperty matched
                // Record.GetLists(); if no list of that name is found here, nothing is yielded.
                var list = caseInfoLazy.Value.Lists.FirstOrDefault(l => l.Name == listName);
                if (list == null)
                    yield break;

                foreach (var row in list.Rows)
                {
                    // Rows with a null value are skipped entirely, unlike Extract, which adds ""
                    // for them; a non-null value that is not a string still yields a DTO with no
                    // documents.
                    var value = row[propertyName];
                    if (value == null)
                        continue;

                    var ids = value as string;
                    yield return new DataFieldTaskDocumentDTO
                    {
                        RecordGuid = Guid.Empty,
                        Title = taskDocument.Title,
                        DataFieldName = taskDocument.DataField,
                        Documents = (string.IsNullOrEmpty(ids) ? null : ids.Split(',').Select(id => CreateDocumentInfo(id, caseNodeId, currentUserInfo, taskDocument.DataField)).Where(r => r != null).ToList()) ?? new List<TaskGuideDocumentInfo>()
                    };
                }
            }
        }

        /// <summary>
        /// Not an iterator, so the DTO is built eagerly inside the try and a
        /// MissingResourceException raised while building it is caught here, logged, and the
        /// document is omitted.
        /// </summary>
        private static IEnumerable<TaskDocumentDTO> TaskDocumentDTOFromTemplate(TaskDocument taskDocument)
        {
            try
            {
                return new TaskDocumentDTO
                {
                    Title = taskDocument.Title,
                    Type = TaskDocumentType.Template,
                    Documents = new List<TaskGuideDocumentInfo> { new TaskGuideDocumentInfo { Title = taskDocument.Title, NodeId = taskDocument.GetTemplateNodeId(), PdfStatus = PdfStatusType.DoesntExist, DossierNodeId = null, LastUpdated = null } }
                }.AsSingleton();
            }
            catch (PrivaVia.ErrorHandling.MissingResourceException)
            {
                Logger.Error("Template with external id '" + taskDocument.TemplateExternalId + "' could not be found. Ignoring this document.");
                return Enumerable.Empty<TaskDocumentDTO>();
            }
        }

        /// <summary>
        /// Yields exactly one DTO per destination guid. A Guid.Empty entry takes precedence over
        /// every per-record entry: if it points at dossier 500, each guid lists the documents of
        /// 500.
        /// </summary>
        private static IEnumerable<TaskDocumentDTO> TaskDocumentDTOFromItemKey(long taskGuideInstanceId, TaskDocument taskDocument, IEnumerable<Guid> destinationDataSourceGuids)
        {
            var dynamicListData = new TaskDynamicListDataHandler().LoadDynamicListData<MatterDynamicListData>(taskGuideInstanceId, taskDocument.ItemKey);
            var globalMatterData = default(MatterDynamicListData);
            {
                if (dynamicListData.TryGetValue(Guid.Empty, out var data))
                    globalMatterData = data as MatterDynamicListData;
            }

            foreach (var destinationDataSourceGuid in destinationDataSourceGuids)
            {
                var matterData = default(MatterDynamicListData);
                {
                    if (dynamicListData.TryGetValue(destinationDataSourceGuid, out var data))
                        matterData = data as MatterDynamicListData;
                }

                // Guids with no usable dossier still get a DTO with an empty document list,
                // keeping one DTO per guid.
                var dossierNodeIdFromMatter = globalMatterData != null ? globalMatterData.ActiveDossierNodeId : matterData?.ActiveDossierNodeId;
                if (dossierNodeIdFromMatter != null)
                {
                    yield return new ItemKeyTaskDocumentDTO
                    {
                        RecordGuid = destinationDataSourceGuid,
                        Title = taskDocument.Title,
                        ItemKey = taskDocument.ItemKey,
                        // NOTE: Only docs directly in dossier for now
                        Documents = DocHandler.GetNoneHiddenChildrenDocuments(dossierNodeIdFromMatter.Value, false, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo).Select(doc => new TaskGuideDocumentInfo { Title = doc.Title, NodeId = doc.NodeId, PdfStatus = doc.PdfStatus, DossierNodeId = dossierNodeIdFromMatter, LastUpdated = doc.AuthorDate, IsDossierDocument = doc.F2DocumentType == F2DocumentType.DossierDocument }).ToList(),
                    };
                }
                else
                {
                    yield return new ItemKeyTaskDocumentDTO
                    {
                        RecordGuid = destinationDataSourceGuid,
                        Title = taskDocument.Title,
                        ItemKey = taskDocument.ItemKey,
                        Documents = new List<TaskGuideDocumentInfo>()
                    };
                }
            }
        }

        /// <summary>
        /// ListLength is set only for list-prefixed data fields and stays null otherwise.
        /// </summary>
        public class DocumentResultSet
        {
            public string Name { get; set; }
            public long? ListLength { get; set; }
            public List<DocumentResult> Documents { get; set; } = new List<DocumentResult>();
        }

        public class DocumentResult
        {
            public string Title { get; set; }
            public long NodeId { get; set; }
            public bool ShowPDF { get; set; }
            public bool FrameIt { get; set; }
            public int? ListIndex { get; set; }

            /// <summary>
            /// ShowPDF uses the explicit setting when given; otherwise it is true only when the
            /// document's file extension is in the configured ShowPDFDocumentFormats list.
            /// </summary>
            public DocumentResult(Document doc, long nodeId, bool? showPDF, int? listIndex = null)
            {
                this.Title = doc.Title;
                this.NodeId = nodeId;
                this.ListIndex = listIndex;
                this.ShowPDF = showPDF != null ? (bool)showPDF : TaskManagementAppSettings.ShowPDFDocumentFormats.CachedValue.Contains(doc.FileExtension);
            }
        }
    }
}
