using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// An internal action on an action task. It is built as a ServletAction.
	/// </summary>
	public class ActionTaskActionDefinition : TaskGuideBaseActionDefinition, IHasInternalNavigation
	{
		[XmlAttribute("ItemKey")]
		public String? ItemKey { get; set; }

		/// <summary>
		/// Relevant for case where the task is placed on a BRANCH TYPE and the action
		/// should deal with a sub element from that data. In this case the same ItemKey
		/// should also be included in the SourceBranch attribute indicating which common
		/// kind of data the branch actually is on. ItemKeys are only relevant for branches
		/// where multiple like items should be acted upon. E.g. a TaskTypeItem contains the
		/// "hours" and the action "WorkTimeAction" should be able to act on several TaskTypeItems. 
		/// </summary>
		[XmlAttribute("Branch")]
		public String? Branch { get; set; }

		[XmlAttribute("SourceBranch")]
		public String? SourceBranch { get; set; }

		[XmlAttribute("Source")]
		public String? Source { get; set; }

		[XmlAttribute("Visibility")]
		public String? Visibility { get; set; }

		[XmlAttribute("Metadata")]
		public String? Metadata { get; set; }

		[XmlAttribute("Visible")]
		public String? Visible { get; set; }

		/// <summary>
		/// This maps the Description attribute. The Description element maps to the next property,
		/// and only that one is passed to the runtime action.
		/// </summary>
		[XmlAttribute("Description")]
		public String? DescriptionObsolete { get; set; }

		[XmlElement("Description")]
		public String? Description { get; set; }

		[XmlElement("ExecuteButton")]
		public SingleStateButtonDefinition? ExecuteButton { get; set; }

		[XmlArray("RelatedItemActions")]
		[XmlArrayItem("RelatedItemAction")]
		public List<RelatedItemActionDefinition>? RelatedItemActions { get; set; }

		[XmlElement("CaseAction")]
		public CaseActionDefinition? CaseAction { get; set; }

		[XmlIgnore]
		public List<CaseActionDefinition>? CaseActions => null;

		public override BaseAction CreateAction(ITaskGuideEnvironment env, String recordType, Boolean globalAction)
		{
			var guideDefinition = env.Guide;

			var itemActions = new List<ItemAction>();
			if (globalAction)
			{
				// As with web pushes, a global action takes its related item actions from the RelatedItemActions list.
				foreach (var itemActionDefinition in this.RelatedItemActions ?? Enumerable.Empty<RelatedItemActionDefinition>())
				{
					var targetType = guideDefinition.GetActionTargetType(itemActionDefinition.ItemKey);
					// Related item actions are tagged with this action's ItemKey, not its Name.
					itemActions.Add(new ItemAction(itemActionDefinition, targetType, ActionSourceType.Action, this.ItemKey));
				}
			}

			return new ServletAction(itemKey: this.ItemKey,
									 branch: this.Branch,
									 sourceBranch: this.SourceBranch,
									 source: Source,
									 metadata: Metadata,
									 title: Title,
									 visible: Visible,
									 description: this.Description,
									 relatedItemActions: itemActions,
									 name: this.Name,
									 validations: this.Validations,
									 actionTargetType: recordType,
									 caption: this.ExecuteButton?.Text,
									 visibility: this.Visibility);
		}

		/// <summary> These are ONLY displayed in List Actions. Has no effect in TaskActions.</summary>
		/// <remarks> There are actions that are managed in the task actions. </remarks>
		[XmlArray("Validations")]
		[XmlArrayItem("InlineValidation", Type = typeof(InlineValidationDefinition))]
		[XmlArrayItem("Validation", Type = typeof(ValidationDefinition))]
		public List<ValidationBaseDefinition>? Validations { get; set; }

		#region IHasInternalNaviagation

		/// <summary> A per view indentifier to get back to where one came from.  The name has relevance, because user may navigate back later. An example of resurfacing name: "BackingUpLock" gets created when a user clicks a video player view. When the video player view action finishes, you are automaticly redirected to all actions with name "BackingUpLock".  </summary>
		public XmlAttributesDefinition? XmlAttributes { get; set; }
		/// <summary>
		/// Describes where navigation goes once execution completes. Its SelectedItemKey variable
		/// counts as a used field.
		/// </summary>
		public NavigateExecuteCompletedOnDefinition? NavigateExecuteCompletedOn { get; set; }
		#endregion

		public override void Check(CheckArgs args)
		{
			var where = "internal action with Title='" + this.Title + "' in an Action Task";

			// Source cannot be combined with Branch or SourceBranch. This error is added before
			// the base checks run.
			if (!String.IsNullOrEmpty(this.Source) && (!String.IsNullOrEmpty(this.Branch) || !String.IsNullOrEmpty(this.SourceBranch)))
				args.Errors.Add(new CheckError($"Action with Source '{this.Source}' can't be combined with 'Branch' or 'SourceBranch' (in {where}). Remove one of the attribute(s)."));

			base.Check(args);
            
			CheckValidations(args);

			var displayVarErrors = new List<string>();

			if (String.IsNullOrWhiteSpace(Title)) args.Errors.Add(new CheckError($"The guide XML file: '{args.GuideKey}' contains an action where 'Title' is empty"));

			// Only Title is checked for localization. Description is not.
			args.CheckLocalization(this.Title, $" in 'Title' in action (Title='{this.Title}') in an Action Task.");

            this.NavigateExecuteCompletedOn?.Check(args, this.Title, where, checkForNameRestrictions: true);

			// Unlike the base class, Visible is checked here as "bool?", so it may evaluate to
			// null.
			args.VarUtil.CheckTaskManagementDisplayVar(this.Visible,
													   CheckVarArgs.StandardVarNamer,
													   allowReferenceTo: false,
													   nullIfMissing: true,
													   "bool?",
													   "'" + this.Title + "'",
													   args.DistinctNamedVars,
													   args.RecordTypes,
													   args.Variables,
													   args.Variants?.DynamicIdentifiers,
													   args.GuideKey,
													   args.FieldDefinitions,
													   args.RecordScope is not null ? new List<String>() { args.RecordScope.Name } : new List<String>(),
													   displayVarErrors);


			CheckError.AddErrors(args.Errors, displayVarErrors);

			// RelatedItemActions is optional; it is only checked when present.
			this.RelatedItemActions?.CheckExecuteOnActions(args, where);
			this.CaseAction?.Check(args, null, where);

			//no need to check if the raid exists on the branch or source branch, because they are the same in the related item action

			if (this.CaseAction != null)
			{
				this.CaseAction.ExecuteOn = ExecuteOnActions.ActionAction;
			}
		}

		protected override void CheckExecuteOnAttributes(CheckArgs args)
		{
			CheckExecuteOnAttributes(args, "Action with ItemKey '" + this.ItemKey + "'", this.HeaderLayout is not null && this.HeaderLayout.Editable, false);
		}

		public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>?, String>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			var output = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>?, String>>();

			if (!String.IsNullOrWhiteSpace(this.Visible))
				output = output.Append(args.CreateDisplayPair(this.Visible));

            // A DisableClientCacheExpression is treated as a display expression alongside Visible.
            if (!String.IsNullOrEmpty(XmlAttributes?.DisableClientCacheExpression))
                output = output.Append(args.CreateDisplayPair(XmlAttributes.DisableClientCacheExpression));

			return output;
		}

		public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
		{
			base.GetUsedFieldsInExpressions(fields, env);
            if (this.NavigateExecuteCompletedOn?.Variables?.SelectedItemKey != null)
			    fields.Add(new IdentifierReference(this.NavigateExecuteCompletedOn.Variables.SelectedItemKey));
		}
	}
}
