/*
 * Resolves an action entry that names a guide-level action rather than defining one, building that
 * action and tagging the result with the name.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ActionTaskActionReferenceDefinition : TaskGuideBaseActionDefinition
    {
        public override BaseAction CreateAction(ITaskGuideEnvironment env, string recordType, bool globalAction)
        {
            // First throws when no guide action has this Name.
            var action = env.Guide.Actions.First(a => a.Name == this.Name);
            var action2 = action.CreateAction(env, recordType, globalAction);
            action2.RegisterActionReference(action.Name);
            return action2;
        }

        public ActionTaskBaseActionDefinition GetAction(Dictionary<string, ActionTaskBaseActionDefinition> actions)
        {
            if (actions.ContainsKey(this.Name))
            {
                return actions[this.Name];
            }

            return null;
        }
    }
}
