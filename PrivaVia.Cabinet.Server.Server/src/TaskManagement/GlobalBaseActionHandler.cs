using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Handles <see cref="BaseAction"/>s that apply to the entire <see cref="TaskGuideInstance"/>.
    /// </summary>
    public class GlobalBaseActionHandler : BaseActionHandler
    {
        /// <summary>
        /// Actions are found through the "TaskGuide_Id" column, so they hang off the guide itself
        /// rather than any single item.
        /// </summary>
        public GlobalBaseActionHandler() : base("TaskGuide_Id")
        {
        }

        public List<BaseAction> GetActionsForTaskGuide(long taskGuideId, ILookup<long, StateValidation> globalActionValidationsLookup)
        {
            return GetObjectsInHierarchy(taskGuideId, globalActionValidationsLookup);
        }
    }
}
