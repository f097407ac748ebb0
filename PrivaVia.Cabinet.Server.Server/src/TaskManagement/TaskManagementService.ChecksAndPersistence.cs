/*
 * Reads a task guide's group setup for one guide instance, checks that a case may be used and that
 * the task, item or guide ids a client sends still match the case's current guide, and builds and
 * saves process and task trees from parsed definitions. Group reading merges the guide's declared
 * groups with the instance's stored on/off values; ReadSetup and ReadGroups both build on
 * ReadGroupsStructured. Saving walks the tree depth-first: each parent row is written through its
 * handler before its children are visited, and the parent's own Save call runs only after its
 * whole subtree is saved. Guide XML blobs are stored once per distinct content, found by MD5 and
 * then compared by exact content. Navigation URLs are mapped to and from task item keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.Variants;
using PrivaVia.Database;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.F2.Messages;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using log4net;
using Type=System.Type;
using PrivaVia.Cabinet.Server.Server.Instance;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public partial class TaskManagementService
    {
        /// <summary>
        /// Holds two string sets, both created empty by the constructor so callers can add to them
        /// without null checks.
        /// </summary>
        private class TaskGuideSearchInfoStat
        {
            public HashSet<string> Keys;
            public HashSet<string> Steps;

            public TaskGuideSearchInfoStat()
            {
                Keys = new HashSet<string>();
                Steps = new HashSet<string>();
            }
        }

        private class RelatedDossierInfo
        {
            public string RelatedTaskTitle { get; set; }
            public string RelatedTargetCondition { get; set; }
            public F2Dossier RelatedDossier { get; set; }
            public RecordScopeSpecifier RecordScopeSpecifier { get; set; }
        }

        #region Reading

        /// <summary>
        /// Turns the structured groups into DTOs in the same Id order. A null groupKeys keeps every
        /// group; otherwise an exclusive group is kept or dropped by its own Key, not by its
        /// members' keys. For example, with groupKeys ["E"] and an exclusive group "E" holding
        /// members B and C, the whole group is returned with both members sorted by Id.
        /// </summary>
        protected SetupDTO ReadSetup(long taskGuideId, long taskGuideInstanceId, string[] groupKeys)
        {
            var sortedGroups = ReadGroupsStructured(taskGuideId, taskGuideInstanceId);
            var res = new List<GroupItemDTO>();
            foreach (var group in sortedGroups)
            {
                // The exclusive case is tested first; an item that is neither an exclusive group
                // nor a group is skipped.
                if (group is ExclusiveGroup)
                {
                    var gr = (ExclusiveGroup)group;
                    if (groupKeys == null || groupKeys.Contains(gr.Key))
                        res.Add(new ExclusiveGroupDTO
                        {
                            Id = group.Id,
                            Title = group.Title,
                            Key = gr.Key,
                            Groups = gr.Groups.Select(g => new GroupDTO { Id = g.Id, Key = g.Key, Title = g.Title, Active = g.Active }).OrderBy(g => g.Id).ToArray()
                        });
                }
                else
                {
                    if (group is Group)
                    {
                        var gr = (Group)group;
                        if (groupKeys == null || groupKeys.Contains(gr.Key))
                            res.Add(new GroupDTO { Id = group.Id, Key = gr.Key, Title = group.Title, Active = gr.Active });
                    }
                }
            }
            return new SetupDTO { GroupItems = res.ToArray() };
        }

        /// <summary>
        /// Splits declarations by the (ExclusiveKey, ExclusiveTitle) pair. A bucket with a null
        /// title becomes one plain Group per declaration, active from the instance's stored value
        /// for that key or else from DefaultActive; a titled bucket becomes a single
        /// ExclusiveGroup. For example, A (no title) plus B and C (key E, title "T") give Group A
        /// and one ExclusiveGroup built from [B, C]. The result is a deferred LINQ query, so each
        /// enumeration builds new group objects; callers that need shared objects must materialise
        /// it once.
        /// </summary>
        protected IEnumerable<GroupItem> ReadGroupsStructured(long taskGuideId, long taskGuideInstanceId)
        {
            var groupDeclarations = GroupDeclarationHandler.GetGroupsForTaskGuide(taskGuideId);
            var values = GroupInstanceHandler.GetFromTaskGuideInstance(taskGuideInstanceId);
            return groupDeclarations
                .GroupBy(gd => (Key: gd.ExclusiveKey, Title: gd.ExclusiveTitle))
                .Select(gd => gd.Key.Title == null
                    ? gd.Select(g => new Group(g, values.TryGetValue(g.Key, out var instance) ? instance.Active : g.DefaultActive))
                    : BuildExclusiveGroup(gd.Key.Title, gd.ToList(), values))
                .Flatten()
                .OrderBy(g => g.Id);
        }

        /// <summary>
        /// An iterator that yields exactly one item, so both branches of the Select in
        /// ReadGroupsStructured produce sequences that Flatten can join. It takes its Id and key
        /// from the first declaration; GroupBy never yields an empty bucket, so groups[0] exists.
        /// </summary>
        protected IEnumerable<GroupItem> BuildExclusiveGroup(string exclusiveTitle, IList<GroupDeclaration> groups, IReadOnlyDictionary<string, GroupInstance> values)
        {
            yield return new ExclusiveGroup(groups[0].Id, groups[0].ExclusiveKey, exclusiveTitle, groups, values);
        }

        #endregion

        #region Utilities for loading guide

        /// <summary>
        /// One row of the layout query: the layout's id, the item that uses it, its XML content and
        /// its MD5.
        /// </summary>
        public class XmlLayoutWithItemId
        {
            public long XmlLayoutId { get; set; }
            public long ItemId { get; set; }
            public string Layout { get; set; }
            public string MD5 { get; set; }
        }

        /// <summary>
        /// Collects the header layouts of the guide's items and the layouts of case-info entries
        /// attached to those items. In a SQL UNION the column names come from the first SELECT, so
        /// the second part maps onto the same aliases. UNION drops only identical rows; the GroupBy
        /// then keeps one row per layout id, so a layout shared by several items is returned once,
        /// with the ItemId of whichever row came first.
        /// </summary>
        public IReadOnlyList<XmlLayoutWithItemId> GetAllLayoutsForTaskGuide(long taskGuideId)
        {
            const string query = @"
select 
  HeaderLayoutXml_Id as XmlLayoutId, 
  item.Id as ItemId,
  x.Content as Layout,
  x.MD5 as MD5
from TaskGuideItem item
join TaskGuideLayoutXml x on x.Id = HeaderLayoutXml_Id
where TaskGuide_Id = @taskGuideId and HeaderLayoutXml_Id is not null
union
select 
  LayoutXml_Id, 
  TaskGuideTaskItem_Id,
  x.Content as Content,
  x.MD5 as MD5
from TaskGuideCaseInfoTaskItem 
join TaskGuideLayoutXml x on x.Id = LayoutXml_Id
where TaskGuideTaskItem_Id in 
  (select Id from TaskGuideItem where TaskGuide_Id = @taskGuideId)
  and LayoutXml_Id is not null";
            Func<IDataRow, XmlLayoutWithItemId> readLayout = r => new XmlLayoutWithItemId() { XmlLayoutId = (long)r["XmlLayoutId"], ItemId = (long)r["ItemId"], Layout = (string)r["Layout"], MD5 = (string)r["MD5"] };
            return new DBHandler().Command(query).Parameter("taskGuideId", taskGuideId)
                .Query(readLayout).GroupBy(l => l.XmlLayoutId).Select(g => g.FirstOrDefault()).ToReadOnlyList();
        }

        #endregion

        #region Checked query execution
        /// <summary>
        /// A missing case node id is refused with AccessDeniedException before any lookup.
        /// Otherwise returns the case from the access check, which also validates the case type and
        /// can take a lock.
        /// </summary>
        public F2Case CheckCaseAccess(long? caseNodeId, PrivaVia.Cabinet.Server.Server.Case.CaseService.AccessTypeEnum access, bool useLock = false)
        {
            if(!caseNodeId.HasValue)
                throw new AccessDeniedException();
            return CaseService.VerifyAccessToCase(CaseNodeId: caseNodeId.Value, AccessType: access, UseLock: useLock, ValidateType: true);         
        }
        /// <summary>
        /// Requires write access, taking a lock, and then asserts through LockService that the case
        /// is not locked; the returned case is discarded, so the method only throws or passes.
        /// </summary>
        public void CheckCaseForOperation(long caseNodeId)
        {
            CheckCaseAccess(caseNodeId: caseNodeId, access: PrivaVia.Cabinet.Server.Server.Case.CaseService.AccessTypeEnum.Write, useLock: true);
            AssertCaseNotLocked(caseNodeId: caseNodeId);
        }
        public void AssertCaseNotLocked(long caseNodeId)
        {
            LockService.AssertNotLocked(caseNodeId);
        }

        /// <summary>
        /// Loads the case's guide instance and the item. A missing item, or one from a different
        /// guide than the instance uses, means the client holds an out-of-date guide, so
        /// MissingResourceException asks for a reload.
        /// </summary>
        private void CheckValidTaskGuideItem(long caseNodeId, long itemId, out TaskGuideInstance taskGuideInstance, out TaskGuideItem taskGuideItem)
        {
            taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
            taskGuideItem = TaskGuideItemHandler.GetNullable(itemId);
            if (taskGuideItem == null || !(taskGuideItem.TaskGuide_Id == taskGuideInstance.TaskGuideId))
                throw new MissingResourceException(_("Could not find task or process. Task guide is updated on the server. Please reload the task guide."));
        }

        private void CheckValidTask(long caseNodeId, long taskId, out TaskGuideInstance taskGuideInstance, out TaskGuideItem taskGuideItem)
        {
            CheckValidTaskHelper(caseNodeId, taskId, out taskGuideInstance, out taskGuideItem, null, false);
        }

        private void CheckValidTask(long caseNodeId, long taskId, out TaskGuideInstance taskGuideInstance, out Task task, Type taskType = null)
        {
            TaskGuideItem item;
            CheckValidTaskHelper(caseNodeId, taskId, out taskGuideInstance, out item, taskType, true);
            // The item came from TaskHandler.Get with the hierarchy read, so it is expected to be
            // a Task; any other type makes this cast throw.
            task = (Task)item;
        }

        /// <summary>
        /// With readHierarchy the task is loaded through TaskHandler, optionally as taskType.
        /// Without it, the id must first exist as a task base and is then loaded as a plain item,
        /// so an id that is not a task gives null. For example, passing a process id to the first
        /// CheckValidTask overload yields null and throws the reload message.
        /// </summary>
        private void CheckValidTaskHelper(long caseNodeId, long taskId, out TaskGuideInstance taskGuideInstance, out TaskGuideItem taskGuideItem, Type taskType, bool readHierarchy)
        {
            taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
            if (readHierarchy)
                taskGuideItem = TaskHandler.Get(taskId, type: taskType);
            else
                taskGuideItem = TaskHandler.GetTaskBaseNullable(taskId) != null ? TaskGuideItemHandler.GetNullable(taskId) : null;
            if (taskGuideItem == null || taskGuideItem.TaskGuide_Id != taskGuideInstance.TaskGuideId)
                throw new MissingResourceException(_("Could not find task. Task guide is updated on the server. Please reload the task guide."));
        }

        /// <summary>
        /// Only compares guide ids; the instance is loaded from the case node and returned for the
        /// caller's later use.
        /// </summary>
        private void CheckValidTaskGuide(long caseNodeId, long taskGuideId, out TaskGuideInstance taskGuideInstance)
        {
            taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
            if (taskGuideId != taskGuideInstance.TaskGuideId)
                throw new MissingResourceException(_("Task guide is updated on the server. Please reload the task guide."));
        }

        /// <summary>
        /// Same check as CheckValidTaskGuide, with a message that also asks the user to reopen the
        /// logs window.
        /// </summary>
        private void CheckValidTaskGuideForLogsRetreival(long caseNodeId, long taskGuideId, out TaskGuideInstance taskGuideInstance)
        {
            taskGuideInstance = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, true);
            if (taskGuideId != taskGuideInstance.TaskGuideId)
                throw new MissingResourceException(_("Task guide is updated on the server. Please reload the task guide and reopen the logs window."));
        }

        #endregion

        #region Instantiation

        /// <summary>
        /// Builds the tree bottom-up: sub-processes and tasks are created first because the Process
        /// constructor takes the finished lists. AutoNavigate is passed only when its Specified
        /// flag is set; otherwise null means no value was given.
        /// </summary>
        protected Process InstantiateProcessesRecursively(ITaskGuideEnvironment env, ProcessDefinition processDef)
        {
            var subprocesses = processDef.Processes.Select(pd => InstantiateProcessesRecursively(env, pd)).ToList();
            var subtasks = processDef.Tasks.Select(td => InstantiateTask(env, td)).ToList();
            var links = InstantiateLinks(processDef);
            var args = new TaskGuideItemConstructorArgs(env, processDef, links);
            AutoNavigateEnum? navigate = processDef.AutoNavigateSpecified ? (AutoNavigateEnum?)processDef.AutoNavigate : null;
            return new Process(
                args,
                processDef.ProcessTitle,
                navigate,
                subprocesses,
                subtasks);
        }

        /// <summary>
        /// The task class is chosen by the runtime type of the definition, so each definition
        /// subclass must be registered with TaskTypeMetaManager; any other type raises
        /// ArgumentException.
        /// </summary>
        protected Task InstantiateTask(ITaskGuideEnvironment env, TaskDefinition taskDef)
        {
            var links = InstantiateLinks(taskDef);
            var args = new TaskConstructorArgs(env, taskDef, links);
            var defType = taskDef.GetType();

            if (TaskTypeMetaManager.IsKnownDefinitionType(defType))
            {
                return TaskTypeMetaManager.GetTypeByDefinition(defType).CreateInstance(args);
            }
            else
            {
                throw new ArgumentException("Custom task types are no longer allowed");
            }
        }

        /// <summary>
        /// Returns a deferred Select, so each enumeration creates new Link objects.
        /// </summary>
        protected IEnumerable<Link> InstantiateLinks(TaskGuideItemDefinition itemDef)
        {
            return itemDef.Links.Select(l => new Link(l.Title, l.Url));
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Per process: register foreign keys, save files, write the row, then recurse into
        /// sub-processes and tasks. The child's RegisterForeignKeys therefore runs after its
        /// parent's handler save, and the final process.Save runs after the whole subtree is
        /// stored.
        /// </summary>
        protected void SaveProcessesRecursively(Process process, StateValidatorsArgs stateValidatorsArgs)
        {
            process.RegisterForeignKeys();
            process.SaveFilesAndRegisterIds();
            ProcessHandler.Save(process);
            foreach (var subproc in process.ProcessList)
                SaveProcessesRecursively(subproc, stateValidatorsArgs);
            foreach (var subtask in process.TaskList)
                SaveTask(subtask, stateValidatorsArgs);
            process.Save(new TaskGuideItem.SaveArgs(stateValidatorsArgs));
        }

        /// <summary>
        /// Same sequence as for processes, with EnforceItemKey before TaskHandler.Save so the key
        /// is set when the row is written.
        /// </summary>
        protected void SaveTask(Task task, StateValidatorsArgs stateValidatorsArgs)
        {
            task.RegisterForeignKeys();
            task.SaveFilesAndRegisterIds();
            task.EnforceItemKey();
            TaskHandler.Save(task);
            task.Save(new TaskGuideItem.SaveArgs(stateValidatorsArgs));
        }

        protected void CreateAutoCompletes(long guideId, IEnumerable<AutoCompleteItem> autoCompletes)
        {
            AutoCompleteDataHandler.Create(guideId, autoCompletes);
        }

        protected void CreateVariants(IEnumerable<Variant> variants)
        {
            VariantDataHandler.Create(variants);
        }

        protected void CreateVariables(IEnumerable<Variable> variables)
        {
            VariableHandler.Create(variables);
        }

        protected void CreateStateValidators(IEnumerable<StateValidator> stateValidators)
        {
            StateValidatorHandler.Create(stateValidators);
        }

        /// <summary>
        /// The actions are copied into a list before being handed to the handler together with the
        /// state validators.
        /// </summary>
        protected void CreateActions(IEnumerable<BaseAction> actions, StateValidatorsArgs stateValidators)
        {
            new CommonBaseActionHandler().Save(actions.ToList(), stateValidators);
        }

        /// <summary>
        /// Finds or creates three layout XML records; the ids are passed in the order header, body,
        /// sidebar.
        /// </summary>
        protected void RegisterLayoutsXml(TaskGuideWithAdditionalInfo guide)
        {
            guide.SetLayoutXmlIds(
                LayoutXmlHandler.FindOrCreateXml(guide.HeaderLayoutXml),
                LayoutXmlHandler.FindOrCreateXml(guide.BodyLayoutXml),
                LayoutXmlHandler.FindOrCreateXml(guide.SideBarXml));
        }

        protected void RegisterInfoFieldsXml(TaskGuideWithAdditionalInfo guide)
        {
            guide.SetInfoFieldsXmlId(FindOrCreateInfoFieldsXml(guide.InfoFieldsXml));
        }

        /// <summary>
        /// MD5 only narrows the candidates; the exact content comparison decides, since different
        /// contents can share a hash. The first matching row wins, and a null or empty match list
        /// leads to a new row whose id is returned. For example, two stored rows with the same MD5
        /// where only the second has equal content return the second row's Id.
        /// </summary>
        public long FindOrCreateInfoFieldsXml(XmlDBDetails infoFieldsXml)
        {
            var matches = InfoFieldsXmlHandler.GetFromMd5(infoFieldsXml.Md5);
            long? key = null;
            if (matches != null)
            {
                foreach (var m in matches)
                {
                    if (m.Content == infoFieldsXml.Content)
                    {
                        key = m.Id;
                        break;
                    }
                }
            }
            if (!key.HasValue)
            {
                key = InfoFieldsXmlHandler.Create(new InfoFieldsXml(infoFieldsXml.Md5, infoFieldsXml.Content));
            }
            return key.Value;
        }

        /// <summary>
        /// A guide without scripts gets a null scripts id instead of a stored record.
        /// </summary>
        protected void RegisterScriptsXml(TaskGuideWithAdditionalInfo guide)
        {
            long? id = null;
            if (guide.ScriptsXml != null)
            {
                id = FindOrCreateScriptsXml(guide.ScriptsXml);
            }
            guide.SetScriptsXmlId(id);
        }

        /// <summary>
        /// Same MD5-then-content lookup as FindOrCreateInfoFieldsXml, applied to the scripts table.
        /// </summary>
        public long FindOrCreateScriptsXml(XmlDBDetails scriptsXml)
        {
            var matches = ScriptsXmlHandler.GetFromMd5(scriptsXml.Md5);
            long? key = null;
            if (matches != null)
            {
                foreach (var m in matches)
                {
                    if (m.Content == scriptsXml.Content)
                    {
                        key = m.Id;
                        break;
                    }
                }
            }
            if (!key.HasValue)
            {
                key = ScriptsXmlHandler.Create(new ScriptsXml(scriptsXml.Md5, scriptsXml.Content));
            }
            return key.Value;
        }

        /// <summary>
        /// A guide without search templates gets a null id.
        /// </summary>
        protected void RegisterSearchTemplatesXml(TaskGuideWithAdditionalInfo guide)
        {
            long? id = null;
            if (guide.SearchTemplatesXml != null)
            {
                id = FindOrCreateSearchTemplatesXml(guide.SearchTemplatesXml);
            }
            guide.SetSearchTemplatesXmlId(id);
        }

        /// <summary>
        /// Same MD5-then-content lookup, applied to search templates.
        /// </summary>
        public long FindOrCreateSearchTemplatesXml(XmlDBDetails searchTemplatesXml)
        {
            var matches = SearchTemplatesXmlHandler.GetFromMd5(searchTemplatesXml.Md5);
            long? key = null;
            if (matches != null)
            {
                foreach (var m in matches)
                {
                    if (m.Content == searchTemplatesXml.Content)
                    {
                        key = m.Id;
                        break;
                    }
                }
            }
            if (!key.HasValue)
            {
                key = SearchTemplatesXmlHandler.Create(new SearchTemplatesXml(searchTemplatesXml.Md5, searchTemplatesXml.Content));
            }
            return key.Value;
        }

        #endregion

        #region Updates

        /// <summary>
        /// Writes each group's Active value for the instance through ModifyIfNeeded, one call per
        /// group key; exclusive groups are expanded to their members.
        /// </summary>
        protected void UpdateGroupInstances(long taskGuideInstanceId, IEnumerable<GroupItem> groups)
        {
            foreach (var groupItem in groups)
            {
                var group = groupItem as Group;
                if (group != null)
                    GroupInstanceHandler.ModifyIfNeeded(taskGuideInstanceId, group.Key, group.Active);
                else
                {
                    // Anything that is not a plain Group is cast to ExclusiveGroup, so the input
                    // may hold only these two kinds.
                    var exclusiveGroup = (ExclusiveGroup)groupItem;
                    foreach (var g in exclusiveGroup.Groups)
                        GroupInstanceHandler.ModifyIfNeeded(taskGuideInstanceId, g.Key, g.Active);
                }
            }
        }

        #endregion

        #region NodeNavigation

        /// <summary>
        /// Groups of one guide instance plus two lookups by group key that point at the same
        /// objects as the Groups list.
        /// </summary>
        protected class GroupSet
        {
            public Dictionary<string, Group> KeyToGroupMap { get; set; }
            public Dictionary<string, ExclusiveGroup> KeyToExclGroupMap { get; set; }
            public IList<GroupItem> Groups { get; set; }
        }

        /// <summary>
        /// Materialises the deferred query once so the maps and the list share objects. Each member
        /// key of an exclusive group maps to its owning group, while KeyToGroupMap covers only
        /// plain groups; on a duplicate key the later entry overwrites the earlier one.
        /// </summary>
        protected GroupSet ReadGroups(long taskGuideId, long taskGuideInstanceId)
        {
            var groups = ReadGroupsStructured(taskGuideId, taskGuideInstanceId).ToList();

            var keyToExclGroupMap = new Dictionary<string, ExclusiveGroup>();
            foreach (var egroup in groups.OfType<ExclusiveGroup>())
                foreach (var gr in egroup.Groups)
                    keyToExclGroupMap[gr.Key] = egroup;

            var keyToGroupMap = new Dictionary<string, Group>();
            foreach (var group in groups.OfType<Group>())
                keyToGroupMap[group.Key] = group;
            return new GroupSet { Groups = groups, KeyToGroupMap = keyToGroupMap, KeyToExclGroupMap = keyToExclGroupMap };
        }

        #endregion

        public string GetNavigationItemKeyFromNodeId(long nodeId)
        {
            return GetItemKeyFromNavigationUrl(NodeNavigationHandler.GetNavigationUrlFromNodeId(nodeId));
        }

        /// <summary>
        /// Accepts two path forms with at least three segments starting with "tasks":
        /// "tasks/item/&lt;id&gt;" looks up the item and returns its ItemKey, and
        /// "tasks/itemkey/&lt;key&gt;" returns the key as written. For example, "tasks/item/42"
        /// gives item 42's key, or null if that item does not exist; every other form gives null.
        /// </summary>
        public string GetItemKeyFromNavigationUrl(string url)
        {
            string key = null;
            var args = PrivaVia.Product.F2.Common.NodeNavigation.NodeNavigationArgsHelper.GetArgs(url, null);
            if (args != null && args.Paths != null && args.Paths.Length >= 3 && args.Paths[0] == "tasks")
            {
                int itemId;
                if (args.Paths[1] == "item")
                {
                    if (int.TryParse(args.Paths[2], out itemId))
                    {
                        TaskGuideItem item = null;
                        try
                        {
                            // A missing item raises MissingResourceException, which is swallowed
                            // here so the method returns null instead.
                            item = new TaskGuideItemHandler().Get(itemId);
                        }
                        catch (MissingResourceException)
                        { } //ignored, not present
                        if (item != null)
                            key = item.ItemKey;
                    }
                }
                else if (args.Paths[1] == "itemkey")
                    key = args.Paths[2];
            }
            return key;
        }

        /// <summary>
        /// Builds the itemkey form that GetItemKeyFromNavigationUrl reads back.
        /// </summary>
        public string CreateNavigationUrlFromItemKey(string itemKey)
        {
            return "tasks/itemkey/" + itemKey;
        }

        /// <summary>
        /// A null, empty or whitespace key removes the node's navigation entry; any other key
        /// replaces it with the itemkey URL.
        /// </summary>
        public void UpdateOrDeleteNavigationUrlFromItemKey(long nodeId, string itemKey)
        {
            if (String.IsNullOrWhiteSpace(itemKey))
                NodeNavigationHandler.Delete(nodeId);
            else
                NodeNavigationHandler.Put(nodeId, CreateNavigationUrlFromItemKey(itemKey));
        }

        #region Creator checkers

        /// <summary>
        /// Two parties count as the same when both DocId and MembershipId match; all other fields
        /// are ignored.
        /// </summary>
        public class CreatorSpecificationType
        {
            public EsdhParty Party { get; set; }
            public bool IsRecursive { get; set; }

            public bool IsSameParty(EsdhParty party)
            {
                return Party.DocId == party.DocId && Party.MembershipId == party.MembershipId;
            }
        }
        #endregion
    }
}
