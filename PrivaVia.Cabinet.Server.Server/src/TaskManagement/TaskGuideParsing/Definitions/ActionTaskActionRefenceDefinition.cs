/*
 * Lets an Action task refer by Name to an action defined once in the guide. At run time it builds
 * that shared action and records the reference. During checks it looks the name up in a
 * dictionary.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

public class ActionTaskActionRefenceDefinition : TaskGuideBaseActionDefinition
{
    public override BaseAction CreateAction(ITaskGuideEnvironment env, string recordType, bool globalAction)
    {
        //GetAction and CreateAction should only be run when the definitions are valid
        var actionDefinition = env.Guide.Actions.First(a => a.Name == Name);
        // The referenced definition builds the action with this call's environment, record type
        // and global flag. The action then records the name through which it was reached.
        var action = actionDefinition.CreateAction(env, recordType, globalAction);
        action.RegisterActionReference(actionDefinition.Name);
        return action;
    }

    public ActionTaskBaseActionDefinition GetAction(Dictionary<string, ActionTaskBaseActionDefinition> actions)
    {
        // Returns null for an unknown name, so callers must handle a missing target.
        if(actions.ContainsKey(Name))
		{
            return actions[Name];
        }
        return null;
	}

}
