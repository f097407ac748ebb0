/*
 * Emits the client-side call that refreshes an inline validation status for a property. The
 * expression is expected to be boolean. Inside a list, the call repeats for each record.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.Actions {
	public class RunInlineValidationAction : Action {
		public string ForProperty { get; protected set; }

		/// <summary>
		/// Builds the validation id, for example "V_Age" at top level or "V_Orders_Age" when the
		/// parent list is Orders.
		/// </summary>
		public string Id(string parentListName = null) => "V_" + (string.IsNullOrEmpty(parentListName) ? PropertyName : parentListName + "_" + PropertyName);

		public RunInlineValidationAction(IExtensionIdentifierInfo identifierInfo, string InlineValidationName, string expr, string forProperty, string recordName) : base(identifierInfo, InlineValidationName, expr, recordName) {
			ForProperty = forProperty;
		}

		public override string ElementName => "InlineValidation";

		public override ExpressionType ExpectedExpressionType => ExpressionType.BoolType;

		public override string ValidationErrorContext => "Client-side InlineValidation action";

		public override bool IsModifyingAction => false;

		/// <summary>
		/// Without a parent list this emits one status call. With a parent list, the call runs
		/// inside $.each over the records from GetRecordArgsString and passes each recordArgs
		/// along.
		/// </summary>
		public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty) {
			var action = parentProperty == null
				? $"Actions.SetInlineValidationStatus('{Id(null)}');"
            : $"$.each({GetRecordArgsString(parentProperty.Name)}, function(index, recordArgs) {{ Actions.SetInlineValidationStatus('{Id(parentProperty.Name)}', recordArgs) }});";

            return action;

		}


		/// <summary>
		/// Appends ForProperty, when set, to the base dependency identifiers with a null second
		/// argument, so that property also counts as a dependency.
		/// </summary>
		public override List<Identifier> GetExpressionDependencyIdentifiers() {
			var toRet = base.GetExpressionDependencyIdentifiers();
			// the trigger property
			if (!string.IsNullOrEmpty(ForProperty))
				toRet.Add(new Identifier(ForProperty, null));

			return toRet;
		}
	}
}
