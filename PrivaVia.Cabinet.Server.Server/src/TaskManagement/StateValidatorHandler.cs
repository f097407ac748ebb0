/*
 * Stores a task guide's state validators and loads them back. Create writes each validator as its
 * own row, and GetFromTaskGuideId looks them up through the guide's variables.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class StateValidatorHandler
    {
        protected GenericHandler<StateValidator> Handler { get; set; }

        public StateValidatorHandler()
        {
            Handler = new GenericHandler<StateValidator>();
        }

        public void Create(IEnumerable<StateValidator> stateValidators)
        {
            // Makes one Create call per validator, in the sequence's order; an empty sequence
            // writes nothing.
            foreach (var stateValidator in stateValidators)
                Handler.Create(stateValidator);
        }

        /// <summary>
        /// Validators belong to the guide through the variable that computes their condition.
        /// </summary>
        public List<StateValidator> GetFromTaskGuideId(long taskGuideId)
        {
            // The guide id is passed as a query parameter rather than put into the SQL text.
            return Handler.Read("TaskGuideVariable_Id IN (SELECT Id FROM TaskGuideVariable WHERE TaskGuide_Id = @taskGuideId)", new { taskGuideId });
        }
    }
}
