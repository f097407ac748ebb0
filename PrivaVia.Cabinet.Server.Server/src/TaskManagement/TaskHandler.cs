/*
 * Loads Task objects through ClassHierarchyHandler, configured with the task types, "Id" as key
 * column and "TaskGuide_Id" as parent column; each method forwards to a base lookup.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskHandler : ClassHierarchyHandler<Task>
    {
        public TaskHandler(IEnumerable<Type> taskTypes) : base(taskTypes, "Id", "TaskGuide_Id")
        {

        }

        /// <summary>
        /// The cast selects the IEnumerable overload, so this constructor does not call itself.
        /// </summary>
        public TaskHandler(params Type[] taskTypes) : this((IEnumerable<Type>)taskTypes) { }

        public List<Task> GetTasksForTaskGuide(long guideId)
        {
            return this.GetObjectsInHierarchy(guideId, null);
        }

        public Task GetTaskForTaskGuide(long guideId, string itemKey, Type type = null)
        {
            // The item key is passed as parameter @itemKey, not spliced into the condition text.
            return this.GetObjectInHierarchy(guideId, "ItemKey = @itemKey", new Dictionary<string, object>{{"itemKey", itemKey}}, type: type);
        }

        public Task GetTaskBase(long id)
        {
            return this.GetBase(id);
        }

        public Task GetTaskBaseNullable(long id)
        {
            return this.GetBaseNullable(id);
        }

        public Task GetTask(long id, Type type = null)
        {
            return this.Get(id, type: type);
        }
    }
}
