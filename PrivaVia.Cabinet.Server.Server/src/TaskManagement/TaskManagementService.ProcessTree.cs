/*
 * Builds the nested tree of process and task DTOs for a task guide instance. ReadProcesses loads
 * the guide's processes and tasks, merges them into one list sorted by TreeLeft, and
 * BuildProcessTree walks that list recursively, with a shared ref index that each call advances.
 * Tasks are loaded through a LoadTaskArgumentBuilder, which fetches all per-guide data once and
 * hands each task its slice. BuildTask wraps task DTO types unknown to TaskTypeMetaManager as XML
 * in an ExternalTaskDTO. Description documents are resolved by numeric or external ID and cached
 * per ID, empty results included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using PrivaVia;
using PrivaVia.Linq;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Utility;
using PrivaVia.DBAppSettings;
using Castle.Core.Logging;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common;
using System.Text.Json.Serialization;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using Process = PrivaVia.Cabinet.Server.Server.TaskManagement.Process;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public partial class TaskManagementService
    {
        /// <summary>
        /// The two early exits give different results: null when the guide has no GuideVisibility
        /// at all, and an empty list when visibility exists but lists no creators.
        /// </summary>
        private List<CreatorSpecificationType> GetCreatorSpecifications(TaskGuideDefinition guide)
        {
            if (guide.GuideVisibility == null)
                return null;

            if (guide.GuideVisibility.CreatorItems == null)
                return new List<CreatorSpecificationType>();

            var creatorSpecifications = new List<CreatorSpecificationType>();

            foreach (var creatorSpec in guide.GuideVisibility.CreatorItems)
            {
                EsdhParty creator = null;
                try
                {
                    // OrganizationNo is passed only when OrganizationNoSpecified is set; otherwise
                    // the lookup gets null for the organization.
                    creator = EsdhPartyHandler.GetPartyFromSearchId(
                        creatorSpec.PartyNo,
                        creatorSpec.OrganizationNoSpecified ? (int?)creatorSpec.OrganizationNo : null,
                        CurrentUserInfo, PartyReference.PartyReferenceKind.WithOrganization);
                }
                catch (MissingResourceException e)
                {
                    // A creator that cannot be found is logged and skipped rather than failing the
                    // guide, so the returned list can be shorter than CreatorItems.
                    Logger.Warn(string.Format("Specified GuideVisibility.Creator not found, PartyNo='{0}', OrganizationNo='{1}'",
                        creatorSpec.PartyNo, creatorSpec.OrganizationNoSpecified ? creatorSpec.OrganizationNo.ToString() : "<null>"), e);
                }

                if (creator != null)
                    creatorSpecifications.Add(new CreatorSpecificationType { Party = creator, IsRecursive = creatorSpec.Recursive });
            }

            return creatorSpecifications;
        }

        /// <summary>
        /// Uses the shared TaskHandler unless specific taskTypes are requested. The filter runs
        /// before Load, so tasks it rejects are never loaded. One argument builder is created and
        /// reused for every remaining task.
        /// </summary>
        public List<Task> LoadTasksForTaskGuide(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, List<Type> taskTypes = null,
            Func<Task, bool> filter = null)
        {
            var taskHandler = taskTypes == null ? TaskHandler : new TaskHandler(taskTypes);
            var taskList = taskHandler.GetTasksForTaskGuide(taskGuideInstance.TaskGuideId);
            if (filter != null)
                taskList = taskList.Where(filter).ToList();

            var loadArgsBuilder = GetLoadTaskArgumentBuilder(taskGuideInstance, infoFields, lazyVarCalculationEnvironment);

            taskList.ForEach(t => t.Load(loadArgsBuilder.GetTaskLoadArgs(t)));

            return taskList;
        }

        /// <summary>
        /// Fetches every piece of per-guide data up front and keys it by task item id, form key or
        /// layout id. Loading each task then only looks values up in these tables instead of
        /// querying per task. The query count stays fixed however many tasks the guide has.
        /// </summary>
        public LoadTaskArgumentBuilder GetLoadTaskArgumentBuilder(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            var stateValidations = StateValidationHandler.GetStateValidationsForTasks(taskGuideInstance.TaskGuideId);
            // Every state validation is expected to carry a TaskGuideTaskItem_Id here; .Value on a
            // null one throws InvalidOperationException.
            var taskStateValidations = stateValidations.ToLookup(sv => sv.TaskGuideTaskItem_Id.Value);
            // Only validations bound to a base action go into this second lookup, which is handed
            // to the action handler below.
            var baseActionStateValidations = stateValidations.Where(sv => sv.TaskGuideBaseAction_Id.HasValue)
                .ToLookup(sv => sv.TaskGuideBaseAction_Id.Value);

            var mailReceiversLookup = new MailReceiverHandler().GetMailReceiversForTaskGuide(taskGuideInstance.TaskGuideId);
            // ToDictionary throws on a duplicate key, so at most one approval process may exist
            // per TaskGuideTask_Id.
            var taskGuidesApprovalProcesses =
                new NullableDictionary<long, TaskGuideApprovalProcess>(
                    new TaskGuideApprovalProcessService().GetByGuideId(taskGuideInstance.TaskGuideId).ToDictionary(ap => ap.TaskGuideTask_Id));

            // Dictionary with assigned dossiers
            var assignedDossierLookup = AssignedDossierService.GetAllAssignedDossiersForTaskGuide(taskGuideInstance.Id)
                .GroupBy(ad => ad.ItemKey)
                .ToDictionary(adg => adg.Key, adg => adg.ToList())
                .ToNullableDictionary();

            // Actions with no task item id are dropped, since they cannot be keyed to a task.
            var actionsLookup = new TaskBaseActionHandler().GetAllActionsForTaskGuide(taskGuideInstance.TaskGuideId, baseActionStateValidations)
                .Where(a => a.TaskGuideTaskItem_Id.HasValue)
                .ToLookup(g => g.TaskGuideTaskItem_Id.Value);

            var dynamicListDataLookup = TaskDynamicListDataHandler.LoadAllDynamicListDataForTaskGuideInstance(taskGuideInstance.Id)
                .ToNullableDictionary();

            // Both dictionaries require unique keys (XmlLayoutId and FormKey); a duplicate makes
            // ToDictionary throw an ArgumentException.
            var layoutLookup = GetAllLayoutsForTaskGuide(taskGuideInstance.TaskGuideId).ToDictionary(l => l.XmlLayoutId);

            var formLookup = FormHandler.GetFormsForTaskGuide(taskGuideInstance.TaskGuideId).ToDictionary(f => f.FormKey);

            var documentLookup = new TaskDocumentHandler().GetDocumentsForTaskGuide(taskGuideInstance.TaskGuideId)
                .GroupBy(d => d.TaskGuideTaskItem_Id)
                .ToDictionary(g => g.Key, g => g.ToList())
                .ToNullableDictionary();

            var selfServiceTaskPropertiesLookup = new SelfServiceTaskPropertyHandler().GetAllPropertiesForTaskGuide(taskGuideInstance.TaskGuideId)
                .GroupBy(p => p.TaskGuideTaskItem_Id)
                .ToDictionary(g => g.Key, g => g.ToList())
                .ToNullableDictionary();

            return new LoadTaskArgumentBuilder(taskGuideInstance, infoFields, lazyVarCalculationEnvironment, taskStateValidations,
                mailReceiversLookup, taskGuidesApprovalProcesses, assignedDossierLookup, actionsLookup,
                dynamicListDataLookup, layoutLookup, formLookup, documentLookup, selfServiceTaskPropertiesLookup
            );
        }

        /**
        * Reads a process graph belonging to a task guide.
        * @param guide The task guide to get the process graph from.
        * @return The root process of the process graph.
        */
        protected ProcessDTO ReadProcesses(TaskGuideInstance tgi, TaskGuide guide, SetupDTO setup, IEnumerable<LayoutActionDTO> layoutActions,
            HashSet<long> pendingAsyncActionIds, InfoFieldsDefinition infoFields, ExtensionRecordDTO extensionRecordDTO, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            // The case node id only feeds the per-node check that decides whether Ruby debug data
            // is collected.
            var nodeId = tgi.CaseNodeId;

            var processes = ProcessHandler.GetProcessesForTaskGuide(guide.Id);
            var tasks = LoadTasksForTaskGuide(tgi, infoFields, lazyVarCalculationEnvironment);

            // Sorting by TreeLeft turns the nested-set tree into pre-order: each parent comes
            // before all its descendants. BuildProcessTree relies on this and requires the first
            // item to be a Process.
            var itemList = processes.Cast<TaskGuideItem>().Union(tasks.Cast<TaskGuideItem>()).OrderBy(i => i.TreeLeft).ToList();
            var itemInstances = TaskGuideItemInstanceHandler.GetFromTaskGuideInstance(tgi.Id);

            var links = LinkHandler.GetLinksForTaskGuide(guide.Id);

            // Older engine versions without this feature get an empty list, so no item receives
            // group references.
            var groupReferences = TaskGuideVersion.SupportsFeature(guide.EngineVersion, TaskGuideVersion.FeatureType.UseGroupReferencesForVisibility)
                ? GroupReferenceHandler.GetGroupReferencesForTaskGuide(guide.Id)
                : new List<GroupReference>();

            // When Ruby debug is off the extractor is null, and no layout XML is parsed for action
            // references.
            Func<string, List<RubyDebugActionReference>> actionReferenceExtractor = TaskManagementAppSettings.RubyDebugEnabled(null, nodeId)
                ? xml => GetReferencedLayoutActions(xml, layoutActions, infoFields)
                : null;

            // The index is passed by ref through the whole recursion; each call advances it past
            // everything it consumes.
            var index = 0;
            return BuildProcessTree(itemList, groupReferences, links, actionReferenceExtractor, pendingAsyncActionIds,
                ref index, false, tgi, itemInstances, guide.Localize, infoFields, extensionRecordDTO, lazyVarCalculationEnvironment);
        }


        protected ProcessDTO BuildProcessTree(List<TaskGuideItem> items, List<GroupReference> groupReferences, List<Link> links,
            Func<string, List<RubyDebugActionReference>> actionReferenceExtractor, HashSet<long> pendingAsyncActionIds,
            ref int index, bool derivedIgnored, TaskGuideInstance tgi, IReadOnlyDictionary<string, TaskGuideItemInstance> itemInstances,
            bool localize, InfoFieldsDefinition infoFields, ExtensionRecordDTO extensionRecordDTO, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            // Consumes the current item, which must be a Process. Anything else means the list is
            // not in the expected pre-order, and the exception reports the position and type.
            var process = items[index++] as Process;
            if (process == null)
                throw new InvalidOperationException($"No Process item found while building process tree (index {index - 1}, was type {items[index - 1].GetType()}).");

            var itemInstance = GetItemInstance(tgi.Id, process.ItemKey, itemInstances);

            var itemLinks = BuildLinks(process, links);
            var descriptionDocuments = BuildDescriptionDocuments(process.DescriptionDocumentId);
            var itemGroupReferences = BuildGroupReferences(process, groupReferences);

            var processDTO = new ProcessDTO();
            process.PopulateDTO(processDTO, new PopulateTaskGuideItemDTOArgs(itemGroupReferences, itemLinks, descriptionDocuments,
                actionReferenceExtractor, pendingAsyncActionIds, derivedIgnored, tgi, itemInstance, tgi.TaskGuideKey, localize,
                infoFields, extensionRecordDTO, lazyVarCalculationEnvironment));

            var childProcesses = new List<ProcessDTO>();
            var childTasks = new List<TaskDTO>();

            // Consumes the direct children of this process. A recursive call moves index past the
            // child's whole subtree, so the next item checked is a sibling. For [P1, T1(P1),
            // P2(P1), T2(P2), T3(P1)], P1 takes T1, the call for P2 takes P2 and T2 and stops at
            // T3, and P1 then takes T3.
            while (index < items.Count && items[index].Parent_Id == process.Id)
            {
                if (items[index] is Process)
                {
                    // The ignored flag is inherited: once a process instance is ignored, every
                    // descendant is built with derivedIgnored true.
                    var child = BuildProcessTree(items, groupReferences, links, actionReferenceExtractor, pendingAsyncActionIds,
                        ref index, derivedIgnored || itemInstance.Ignored, tgi,
                        itemInstances, localize, infoFields, extensionRecordDTO, lazyVarCalculationEnvironment);

                    // Child processes with no tasks and no sub-processes are left out. Their items
                    // were still consumed, so the walk stays aligned. An empty grandchild being
                    // dropped can in turn make its parent empty.
                    if (child.Tasks.Length > 0 || child.Processes.Length > 0)
                        childProcesses.Add(child);
                }
                else
                {
                    // Any non-Process item is cast to Task; an item of another type would throw
                    // InvalidCastException.
                    var task = (Task)items[index++];

                    // Reusing these variables is harmless because the process's own links,
                    // documents and groups were already passed to PopulateDTO above.
                    itemLinks = BuildLinks(task, links);
                    descriptionDocuments = BuildDescriptionDocuments(task.DescriptionDocumentId);
                    itemGroupReferences = BuildGroupReferences(task, groupReferences);

                    childTasks.Add(BuildTask(task, itemGroupReferences, itemLinks, descriptionDocuments, actionReferenceExtractor, pendingAsyncActionIds, derivedIgnored || itemInstance.Ignored, tgi,
                        GetItemInstance(tgi.Id, task.ItemKey, itemInstances),
                        localize, infoFields, extensionRecordDTO, lazyVarCalculationEnvironment));
                }
            }

            processDTO.Processes = childProcesses.ToArray();
            processDTO.Tasks = childTasks.ToArray();

            return processDTO;
        }

        /// <summary>
        /// The layout serializer is created on first use and reused for later layouts.
        /// </summary>
        protected XmlSerializer LayoutSerializer
        {
            get
            {
                if (_layoutSerializer == null)
                    _layoutSerializer = XmlSerializerUtility.GetOrInstantiateXmlSerializer<LayoutDefinition>();
                return _layoutSerializer;
            }
        }

        /// <summary>
        /// Lists the layout actions that a layout XML references, for Ruby debug output. Null XML
        /// or a null deserialized layout gives an empty list. Each reference is matched to a layout
        /// action by name and record type; First throws if none matches.
        /// </summary>
        private List<RubyDebugActionReference> GetReferencedLayoutActions(string xml, IEnumerable<LayoutActionDTO> layoutActions,
            InfoFieldsDefinition infoFields)
        {
            if (xml == null)
                return new List<RubyDebugActionReference>();

            LayoutDefinition layout;
            using (TextReader r = new StringReader(xml))
            {
                layout = (LayoutDefinition)LayoutSerializer.Deserialize(r);
            }

            if (layout == null)
                return new List<RubyDebugActionReference>();

            var actionRefs = layout.GetActionReferences(infoFields);
            return actionRefs.Select(ar =>
            {
                var action = layoutActions.First(la => la.Name == ar.ActionName && la.RecordType == ar.RecordType);
                return new RubyDebugActionReference
                {
                    Id = action.Id,
                    Title = action.Title,
                    IsWebPushAction = action.IsWebPushAction,
                    ListName = ar.DataSource
                };
            }).ToList();
        }


        protected TaskDTO BuildTask(Task task, string[] groupReferences, LinkDTO[] links, Document[] descriptionDocuments,
            Func<string, List<RubyDebugActionReference>> actionReferenceExtractor, HashSet<long> pendingAsyncActionIds,
            bool derivedIgnored, TaskGuideInstance tgi, TaskGuideItemInstance itemInstance, bool localize,
            InfoFieldsDefinition infoFields, ExtensionRecordDTO extensionRecordDTO, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            // CreateDTO lets the task choose its concrete DTO type before it is populated.
            var taskDTO = task.CreateDTO();
            task.PopulateDTO(taskDTO, new PopulateTaskGuideItemDTOArgs(groupReferences, links, descriptionDocuments, 
                actionReferenceExtractor, pendingAsyncActionIds, derivedIgnored, tgi, itemInstance, tgi.TaskGuideKey, 
                localize, infoFields, extensionRecordDTO, lazyVarCalculationEnvironment));

            var taskDtoType = taskDTO.GetType();
            // DTO types not registered with TaskTypeMetaManager are sent as UTF-8 XML text, tagged
            // with their assembly-qualified type name, instead of as the typed object.
            if (!TaskTypeMetaManager.IsKnownDTOType(taskDtoType))
            {
                using (var stream = new MemoryStream())
                {
                    XmlSerializerSingleton.Serialize(taskDtoType, stream, taskDTO);

                    return new ExternalTaskDTO
                    {
                        TypeName = taskDtoType.AssemblyQualifiedName,
                        Content = System.Text.Encoding.UTF8.GetString(stream.ToArray())
                    };
                }
            }

            return taskDTO;
        }

        protected string[] BuildGroupReferences(TaskGuideItem item, List<GroupReference> groupReferences)
        {
            return groupReferences.Where(g => g.TaskGuideItem_Id == item.Id).Select(g => g.Group).ToArray();
        }

        protected LinkDTO[] BuildLinks(TaskGuideItem item, List<Link> links)
        {
            return links.Where(l => l.TaskGuideItem_Id == item.Id)
                .Select(l => new LinkDTO
                {
                    Title = l.Title,
                    Url = l.Url
                }).ToArray();
        }

        /// <summary>
        /// Resolves a description document ID to documents. A numeric ID is tried first as a
        /// dossier document number, giving the dossier's child documents, then as a single
        /// document. Any other ID is tried as a document external ID, then as a public template
        /// external ID.
        /// </summary>
        protected Document[] BuildDescriptionDocuments(string documentId)
        {
            // A null ID yields an empty array and is not cached.
            if (documentId == null)
                return new Document[0];

            // Results are cached per ID, including empty ones, so a missing or inaccessible
            // document is looked up only once while the cache lives.
            if (DescriptionDocumentCache.ContainsKey(documentId))
                return DescriptionDocumentCache[documentId];

            long id;
            Document[] documents = null;

            try
            {
                if (long.TryParse(documentId, out id))
                {
                    var dossier = DossierHandler.GetDossierByDocumentNumber(id);
                    if (dossier != null)
                    {
                        documents = DocHandler.GetChildrenDocuments(dossier.NodeId, false, false, CurrentUserInfo);
                    }
                    else
                    {
                        // Version -1 is the active version; with no access message an inaccessible
                        // document gives null here instead of an exception.
                        var doc = DocHandler.GetDocumentInfo(id, version: -1, userInfo: CurrentUserInfo);
                        if (doc != null)
                            documents = new[] { doc };
                    }
                }
                else
                {
                    var nodeId = DocHandler.GetDocumentNodeIdFromExternalId(documentId) ??
                                 DocHandler.GetPublicTemplateNodeIdFromExternalId(documentId);

                    if (nodeId != null)
                    {
                        var doc = DocHandler.GetDocumentInfo(nodeId.Value, version: -1, userInfo: CurrentUserInfo);
                        if (doc != null)
                            documents = new[] { doc };
                    }
                }
            }
            catch (AccessDeniedException)
            {
                // Access denial is logged only at debug level. Because documents stays null, the
                // warning below is also written and the empty result is cached.
                Logger.DebugFormat("Access denied to document '{0}' specified as description document in task guide.",
                    documentId);
            }

            if (documents == null)
            {
                documents = new Document[0];
                Logger.WarnFormat("Could not locate either dossier or document with ID {0} for use as description document in process", documentId);
            }

            DescriptionDocumentCache.Add(documentId, documents);
            return documents;
        }

#region Setup

        /**
       * Gets a TaskManagement setup for a given task guide.
       * @param taskGuideId The task guide to get setup for.
       */
        protected SetupDTO ReadSetup(long taskGuideId, long taskGuideInstanceId)
        {
            // Calls the three-argument overload with null as the third argument.
            return ReadSetup(taskGuideId, taskGuideInstanceId, null);
        }
#endregion
        }
}
