using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class StateValidationHandler
    {
        protected GenericHandler<StateValidation> Handler { get; set; }

        public StateValidationHandler()
        {
            Handler = new GenericHandler<StateValidation>();
        }

        public void Save(StateValidation stateValidation)
        {
            Handler.Create(stateValidation);
        }

        /// <summary>
        /// The validations of the guide's own actions, by action id.
        /// </summary>
        public ILookup<long, StateValidation> GetStateValidationsForGlobalActions(long taskGuideId)
        {
            return Handler.Read("TaskGuideBaseAction_Id IN (SELECT Id FROM TaskGuideBaseAction WHERE TaskGuide_Id = @taskGuideId)", new { taskGuideId })
                .ToLookup(v => v.TaskGuideBaseAction_Id.Value);
        }

        /// <summary>
        /// The validations of the guide's tasks and of their actions, all carrying a task item id.
        /// </summary>
        public List<StateValidation> GetStateValidationsForTasks(long taskGuideId)
        {
            return Handler.Read("TaskGuideTaskItem_Id IN (SELECT Id FROM TaskGuideItem WHERE TaskGuide_Id = @taskGuideId)", new { taskGuideId }).ToList();
        }
    }
}
