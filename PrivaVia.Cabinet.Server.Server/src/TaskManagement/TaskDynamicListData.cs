/*
 * Holds the data a task keeps per extension row, or once with no row, for a task guide instance,
 * as a class hierarchy with three registered subtypes. The handler's loaders turn rows into
 * dictionaries keyed by ExtensionRowId, with Guid.Empty standing for the entry that has no row.
 * The full-instance loader adds an outer level keyed by ItemKey.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideTaskDynamicListData")]
    public class TaskDynamicListData: IClassHierarchyBase
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long TaskGuideInstance_Id { get; protected set; }
        public string ItemKey { get; set; }
        public Guid? ExtensionRowId { get; protected set; }
        public string ErrorMessage { get; set; }

        [Mapping(Field.ObjectRelation)]
        public Task Parent { get; protected set; }

        public TaskDynamicListData() { }

        public TaskDynamicListData(long taskGuideInstance_Id, string itemKey, Guid? extensionRowId, string errorMessage)
        {
            TaskGuideInstance_Id = taskGuideInstance_Id;
            ItemKey = itemKey;
            ExtensionRowId = extensionRowId;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Empty here; subtypes can override these hooks.
        /// </summary>
        public virtual void CompleteLoad(object args)
        {
        }

        public virtual void CompleteSave(object args)
        {
        }

        public virtual void CompleteDelete()
        {
        }
    }

    public class TaskDynamicListDataHandler : ClassHierarchyHandler<TaskDynamicListData>
    {
        /// <summary>
        /// Only these three subtypes are registered for loading.
        /// </summary>
        public TaskDynamicListDataHandler()
        :base(new List<Type> { typeof(CasePartyDynamicListData), typeof(MatterDynamicListData), typeof(SelfServiceDynamicListData) }, "Id", "TaskGuideInstance_Id") { }

        public Dictionary<Guid, TaskDynamicListData> LoadDynamicListData<T>(long taskguideInstanceId, string itemKey) where T : TaskDynamicListData
        {
            // The type argument restricts the load to T. ToDictionary throws on duplicate keys,
            // for example two rows with the same ExtensionRowId, or a row with no ExtensionRowId
            // alongside one whose id is Guid.Empty.
            var result = GetObjectsInHierarchy(taskguideInstanceId, "ItemKey = @itemKey",
                new Dictionary<string, object>() { { "itemKey", itemKey } }, type: typeof(T));
            var dict = result.ToDictionary(dd => dd.ExtensionRowId ?? Guid.Empty);
            return dict;
        }

        public Dictionary<Guid, TaskDynamicListData> LoadDynamicListData(long taskguideInstanceId, string itemKey)
        {
            // Same as the generic overload but over every registered subtype, so rows of different
            // subtypes for one ExtensionRowId collide as duplicate keys.
            var result = GetObjectsInHierarchy(taskguideInstanceId, "ItemKey = @itemKey",
                new Dictionary<string, object>() { { "itemKey", itemKey } }, null);
            var dict = result.ToDictionary(dd => dd.ExtensionRowId ?? Guid.Empty);
            return dict;
        }

        public Dictionary<string, Dictionary<Guid, TaskDynamicListData>> LoadAllDynamicListDataForTaskGuideInstance(long taskguideInstanceId)
        {
            var result = GetObjectsInHierarchyMultiple("TaskGuideInstance_Id = @TaskGuideInstanceId",
                new Dictionary<string, object> { ["TaskGuideInstanceId"] = taskguideInstanceId }, null, null);
            // A row with a null ItemKey forms a null group key, and ToDictionary then throws
            // ArgumentNullException. Duplicate ExtensionRowIds within one ItemKey throw as in the
            // single-item loaders.
            var dict = result.GroupBy(d => d.ItemKey).ToDictionary(g => g.Key, g => g.ToDictionary(dd => dd.ExtensionRowId ?? Guid.Empty));
            return dict;
        }

        public T GetNonListData<T>(long taskguideInstanceId, string itemKey) where T : TaskDynamicListData
        {
            // Matches only the entry with no extension row. The as cast returns null when the
            // loaded object is not a T.
            var result = GetObjectInHierarchy(taskguideInstanceId, "ExtensionRowId is null and ItemKey = @itemKey",
                new Dictionary<string, object>() { { "itemKey", itemKey } }, null, typeof(T));
            return result as T;
        }

        public IEnumerable<T> Get<T>(long taskguideInstanceId,string itemKey) where T : TaskDynamicListData
        {
            // Cast<T> runs lazily and throws InvalidCastException on enumeration if an object is
            // not a T.
            return GetObjectsInHierarchy(taskguideInstanceId, "ItemKey = @itemKey",
                new Dictionary<string, object>() { { "itemKey", itemKey } }, type: typeof(T)).Cast<T>();
        }
        
        public IEnumerable<TaskDynamicListData> Get(long taskguideInstanceId, Guid extensionRowId)
        {
            return GetObjectsInHierarchy(taskguideInstanceId, "ExtensionRowId = @extensionRowId",
                new Dictionary<string, object>() { { "extensionRowId", extensionRowId } }, null);
        }

        public IEnumerable<TaskDynamicListData> Get(long taskguideInstanceId, IEnumerable<Guid> extensionRowIds)
        {
            // Distinct stops one row's data loading twice. Each remaining id runs its own query,
            // and only when the result is enumerated.
            return extensionRowIds.Distinct().SelectMany(extensionRowId => Get(taskguideInstanceId, extensionRowId));
        }
    }
}
