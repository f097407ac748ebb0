/*
 * Describes a task that carries extra actions from its Actions XML array, where each entry is an
 * inline action, a web push, or a by-name reference to a guide-level action. Checking runs the
 * base task check, then resolves and checks each reference, then checks the action-base entries.
 * The display-variable and field collectors add each listed action's results to the base results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// An action task is a task, that has additional actions attached to it.
	/// </summary>
	public class ActionTaskDefinition : TaskDefinition
	{
		/// <summary>
		/// Declared with new, so code that holds the object as TaskDefinition reaches the base
		/// member of this name, not this list.
		/// </summary>
		[XmlArray("Actions")]
		[XmlArrayItem("Action", typeof(ActionTaskActionDefinition))]
		[XmlArrayItem("WebPush", typeof(ActionTaskWebPushDefinition))]
        [XmlArrayItem("ActionRef", typeof(ActionTaskActionReferenceDefinition))]
		public new List<TaskGuideBaseActionDefinition>? ActionTaskActions { get; set; }
        

		public override void Check(CheckArgs args)
		{
			base.Check(args);

            CheckActionRefences(args);
			// Of the three XML item types, only web pushes derive from
			// ActionTaskBaseActionDefinition, so inline Action and ActionRef entries are not
			// checked in this loop.
			foreach (var action in this.ActionTaskActions.OfType<ActionTaskBaseActionDefinition>())
				action.Check(args);
		}

        private void CheckActionRefences(CheckArgs args)
        {
            // ToDictionary throws if two global actions share a Name.
            var actions = args.GlobalActions.ToDictionary(a => a.Name);
            foreach (var actionReferenceDefinition in this.ActionTaskActions.OfType<ActionTaskActionReferenceDefinition>())
            {
                var action = actionReferenceDefinition.GetAction(actions);
                if (action == null)
                {
                    args.Errors.Add(new CheckError($"Action task with title '{this.Title}' has unknown action reference with name {actionReferenceDefinition.Name}. Action references must be defined in Guide.Actions"));
                    continue;
                }

                //validation must occur, because a reference doesn't have the required property e.g. Url for WebPush, so it cannot be checked when parsing guide file
                action.Check(args);
            }
        }
        
		protected override void CheckExecuteOnAttributes(CheckArgs args)
		{
			CheckExecuteOnAttributes(args, "Action task with ItemKey '" + this.ItemKey + "'", this.HeaderLayout is not null && this.HeaderLayout.Editable, false);
		}

		public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>?, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			var displays = base.GetDisplayVarReferences(args);

			foreach (var action in this.ActionTaskActions)
				displays = displays.Concat(action.GetDisplayVarReferences(args));

			return displays;
		}

		public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
		{
			base.GetUsedFieldsInExpressions(fields, env);

			foreach (var action in this.ActionTaskActions)
				action.GetUsedFieldsInExpressions(fields, env);
		}
	}
}
