/*
 * Builds a task whose work is a list of actions taken from its definition, and maps it to a
 * relation table keyed by the base task item column. Every action is created from the shared
 * environment and registered with this task. Its DTO reports the type name "Action".
 */
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideActionTaskItem",
        BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
    public class ActionTask : ActionTaskBase
    {
        public ActionTask()
        {
        }

        public ActionTask(TaskConstructorArgs args) : base(args)
        {
            // The cast throws InvalidCastException if the definition is not an
            // ActionTaskDefinition.
            var def = (ActionTaskDefinition) args.TaskDefinition;

            Actions = def.ActionTaskActions.Select(a => a.CreateAction(args.Environment, null, false)).ToList();
            Actions.ForEach(a => a.RegisterExternals(this));
        }

        public override TaskDTO CreateDTO()
        {
            return new ActionTaskDTO
            {
                TaskTypeName = "Action"
            };
        }
    }
}
