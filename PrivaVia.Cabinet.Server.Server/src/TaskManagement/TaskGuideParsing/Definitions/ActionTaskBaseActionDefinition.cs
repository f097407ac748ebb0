using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using static PrivaVia.Product.F2.Common.TaskManagement.CheckVarArgs;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>A task of type ActionTask can have one or more
	/// XML elements of type ActionTaskActionDefinition as children.
	/// The ActionTask task type, and all ActionTaskActionDefinitions
	/// are registered with the Task Guide engine, like all other
	/// task types must be.
	/// <para>This 'base action definition' is the super type of an action task 'action definition', whereas the ActionTaskActionDefinition
	/// is one of those definitions</para></summary>
	public abstract class ActionTaskBaseActionDefinition : TaskGuideBaseActionDefinition, IHaveValidationContext, ILayoutAction
	{
		[XmlAttribute("Title")]
		public String Title { get; set; }

        [XmlAttribute("Visible")]
		public String? Visible { get; set; }

		[XmlElement("Description")]
		public String? Description { get; set; }

		[XmlElement("ExecuteButton")]
		public SingleStateButtonDefinition? ExecuteButton { get; set; }


		/// <summary>
		/// Runs the common checks for every action task action: validations, a non-blank Title,
		/// localization of Title and Description, and a bool expression in Visible.
		/// </summary>
		public virtual void Check(CheckArgs args)
		{
			CheckValidations(args);

			// Errors from the display variable check are collected as strings and converted in one
			// step at the end.
			var errors = new List<string>();

			// A whitespace-only Title counts as empty.
			if (String.IsNullOrWhiteSpace(Title)) args.Errors.Add(new CheckError($"The guide XML file: '{args.GuideKey}' contains an action where 'Title' is empty"));

			args.CheckLocalization(this.Description, " in 'Description' in action with Name '" + Name + "'");
			args.CheckLocalization(this.Title, " in 'Title' in action with Name '" + Name + "'");

			args.VarUtil.CheckTaskManagementDisplayVar(this.Visible,
													   StandardVarNamer,
													   igonoreHiddenVariables: false,
													   isWritableContext: true,
													   "bool",
													   "'" + this.Title + "'",
													   args.DistinctNamedVars,
													   args.RecordTypes,
													   args.Variables,
													   args.Variants?.DynamicIdentifiers,
													   args.GuideKey,
													   args.FieldDefinitions,
													   args.RecordScope is not null ? new List<String>() { args.RecordScope.Name } : new List<String>(),
													   errors);


			CheckError.AddErrors(args.Errors, errors);
		}


		public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>?, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			var display = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>?, string>>();

			// An empty Visible contributes no display reference.
			if (!String.IsNullOrEmpty(this.Visible))
				display = display.Append(args.CreateDisplayPair(this.Visible));

			return display;
		}

		/// <summary>
		/// Layouts refer to this action by its Name.
		/// </summary>
		public String LayoutActionName => this.Name;
        /// <summary>
        /// The layout sets this when the action is placed in a list for a record type. LayoutCheck
        /// treats non-null as meaning "in a list".
        /// </summary>
        public String? LayoutActionRecordType { get; set; }

		
		/// <summary>
		/// Does nothing by default. Subclasses override it to report layout-specific errors.
		/// </summary>
		public virtual void LayoutCheck(CheckLayoutArgs args)
		{
		}

		/// <summary> These are ONLY displayed in List Actions. Has no effect in TaskActions.</summary>
		/// <remarks> There are actions that are managed in the task actions. </remarks>
		[XmlArray("Validations")]
		[XmlArrayItem("InlineValidation", typeof(InlineValidationDefinition))]
		[XmlArrayItem("Validation", typeof(ValidationDefinition))]
		public List<ValidationBaseDefinition>? Validations { get; set; }

		private void CheckValidations(CheckArgs args)
		{
            ValidationDefinitionHelper.CheckValidationContext(args, this.Validations);
		}
	}
}
