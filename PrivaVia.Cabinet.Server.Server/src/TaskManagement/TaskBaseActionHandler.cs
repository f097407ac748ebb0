/*
 * Loads the base actions attached to task items through the base handler keyed on
 * TaskGuideTaskItem_Id, with their state validations grouped by action id.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskBaseActionHandler : BaseActionHandler
    {
        public TaskBaseActionHandler() : base("TaskGuideTaskItem_Id") { }

        public List<BaseAction> GetActionsForTask(long taskItemId, List<StateValidation> stateValidations)
        {
            // Throws if any validation lacks TaskGuideBaseAction_Id, because .Value is read. A
            // null list passes a null lookup.
            return GetObjectsInHierarchy(taskItemId,
                stateValidations?.ToLookup(sv => sv.TaskGuideBaseAction_Id.Value));
        }

        public List<BaseAction> GetAllActionsForTaskGuide(long taskGuideId, ILookup<long, StateValidation> stateValidations)
        {
            // The subquery covers every item of the task guide, so all of its task actions load in
            // one call.
            return GetObjectsInHierarchyMultiple("TaskGuideTaskItem_Id in (select Id from TaskGuideItem where TaskGuide_Id = @TaskGuideId)",
                new Dictionary<string, object> { ["TaskGuideId"] = taskGuideId },
                stateValidations);
        }
    }
}
