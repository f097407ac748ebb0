/*
 * Builds, as text, the client-side JavaScript for a submission extension. It emits an Actions
 * object of numbered action functions, arrays of action names, and a Dependencies map that says
 * which actions to rerun when an identifier changes. A separate method emits an InlineValidations
 * object with the pages, property and compiled function of each inline validator.
 * GetActionJavaScript records which identifiers each action reads, keyed by Dependency values.
 * OrderActions then gives every action a position such that a modifying action sorts ahead of the
 * actions reading what it modifies. ExpandAllDependencies closes each identifier's action set over
 * chains of modifying actions, and every emitted name array is sorted by descending position.
 */
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using static PrivaVia.F2.SelfService.Common.SelfServiceExpressionConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace F2ExtensionGenerator.Base {
	public static class JavaScriptGenerator {
		private static readonly System.Text.RegularExpressions.Regex MatchLambdaParameterPrefix = new System.Text.RegularExpressions.Regex(@"\$\w+\$\.");

		/// <summary>
		/// Identifies a tracked identifier: Name, an optional ParentName when it is a member of a
		/// list's records, and External, set when it was read through a member access. The struct
		/// does not override Equals, so values with equal fields count as the same dictionary key,
		/// and reads of one identifier from many actions gather under one entry.
		/// </summary>
		public struct Dependency {
			public string Name { get; set; }
			public string ParentName { get; set; }
			public bool External { get; set; }
			public Dependency (string name) : this (name, null, false) { }
			public Dependency (string name, string parentName) : this (name, parentName, false) { }
			public Dependency (string name, string parentName, bool external) {
				Name = name;
				ParentName = parentName;
				External = external;
			}

			/// <summary>
			/// For example Name "Price", ParentName "Items", External true gives "Price (of Items,
			/// ext: True)"; with no parent it gives just the name.
			/// </summary>
			public override string ToString () {
				return Name + (ParentName != null ? " (of " + ParentName + ", ext: " + External + ")" : "");
			}

			/// <summary>
			/// For example "Items.Price", or just "Total" when there is no parent.
			/// </summary>
			public string DotString => (ParentName != null ? ParentName + "." : "") + Name;


		}

		/// <summary>
		/// Produces OnChangeHandler, Actions, ActionNames, ValidationActionNames,
		/// GlobalActionNames, ListActionNames and Dependencies. All ordering comes from
		/// OrderActions, which must run after every action has been collected.
		/// </summary>
		public static string GetActionJavaScript (SubmissionExtension ext) {
			// Maps each identifier to the names of the actions that read it; a key for a list
			// itself may map to an empty set.
			Dictionary<Dependency, HashSet<string>> dependencies = new Dictionary<Dependency, HashSet<string>> ();
			Dictionary<string, ActionItemResult> actionNameToActionResult = new Dictionary<string, ActionItemResult> ();

			List<string> createdActions = new List<string> ();
			List<string> createdValidationActions = new List<string> ();
			HashSet<string> modifyingActions = new HashSet<string>();
			List<string> globalActionNames = new List<string> ();
			// List name to the actions that run for that list: actions of items inside the list,
			// plus global actions whose UsedInLists names it.
			Dictionary<string, List<string>> listActionItems = new Dictionary<string, List<string>> ();


			var builder = new StringBuilder ();
			builder.AppendLine ("var OnChangeHandler = { };");
			builder.AppendLine ("var Actions =");
			builder.AppendLine ("{");

			int actionNumber = 0;
			foreach (var ai in ext.AllActionItems) {
				foreach (var action in ai.ActionItem.Actions) {
					var js = action.GetAction (ext, ai.ParentProperty);
					// A null action is skipped without consuming a number, so the emitted names
					// stay contiguous: A0, A1, A2…
					if (js == null) continue;

					if (actionNumber > 0)
						builder.AppendLine (",");
					string actionName = $"A{actionNumber}";

					// added recordGuid to enable edits for multiple records in one submission
					builder.Append ($"    {actionName}: function(recordGuid) {{ { js } }}");

					createdActions.Add (actionName);
					if (action is RunInlineValidationAction)
						createdValidationActions.Add (actionName);

					// Lets the ordering and expansion steps find, for a modifying action, its
					// item's Name and parent, i.e. the identifier it writes.
					actionNameToActionResult.Add (actionName, ai);


					// Expand action variable tables to dependecies by streaming through the variable tables, aggregating any
					// identifier found.

					var variables = ext.ExpandActionVariableDependencies(action);

					foreach (var variable in variables) {
						var setIdentifier = variable as SetIdentifier;
						// For a SetIdentifier the tracked id is that of its Next element; for any
						// other variable it is the variable's own Id.
						var id = setIdentifier?.Next?.Id ?? (setIdentifier != null ? variable.Next.Id : variable.Id);
						var memberIdentifier = variable as MemberIdentifier;
						// The parent is the owner of a member access, else the enclosing list when
						// the action item lives in one, else null for a root identifier.
						var idParent = memberIdentifier != null ? memberIdentifier.Parent.Id : (ai.HasParent ? ai.ParentProperty.Name : null);
						// Since && binds tighter than ||, enumeration values are skipped only
						// without a parent, while "__ParentName" is skipped in every case.
						if (ext.IdentifierScope.IsEnumerationType(id) && idParent == null || id == "__ParentName")
							continue; // Do not track enumeration values as they will not change in submissions

						// Special case: Parent and Identifier refer to current row, take it as is
						if (ai.HasParent && id == "Parent")
							id = ai.ParentProperty.Name;
						// Both the id and the parent named "Parent" are rewritten to the enclosing
						// list's name, so they share keys with direct references to that list.
						if (ai.HasParent && idParent == "Parent")
							idParent = ai.ParentProperty.Name;

						// The record type comes from the enclosing list when there is one;
						// otherwise it is the item type of the parent identifier's list type. A
						// null result makes the read count as a root identifier.
						var myType = ai.HasParent ? ai.ParentProperty.MyRecordType : (ext.IdentifierScope.GetIdentifier (idParent)?.Type as ListType)?.ItemType as RecordType;
						var isPropertyVariable = myType != null && (myType.IsProperty (id) || myType.IsVariable (id));


						if (isPropertyVariable) {
							// Reads through a member access are stored with External true;
							// same-row reads are stored with External false, so the two end up in
							// separate Internal/External arrays.
							var memberIdentified = new Dependency { Name = id, ParentName = idParent, External = variable is MemberIdentifier };
							if (!dependencies.ContainsKey (memberIdentified))
								dependencies.Add (memberIdentified, new HashSet<string> ());
							dependencies[memberIdentified].Add (actionName);

							// Ensures the parent list exists as a root key, even with no actions.
							// Only root keys are emitted with their children, so without this the
							// member entry would never appear.
							var listIdentified = new Dependency { Name = idParent };
							if (!dependencies.ContainsKey (listIdentified))
								dependencies.Add (listIdentified, new HashSet<string> ());
						} else {
							// Not a record member: tracked at root level with no parent.
							var rootId = new Dependency { Name = id };
							if (!dependencies.ContainsKey (rootId))
								dependencies[rootId] = new HashSet<string> ();
							dependencies[rootId].Add (actionName);
						}
					}




					// Global actions also appear in the list of every list they are used in;
					// parented actions belong only to their own list.
					if (!ai.HasParent) {
						globalActionNames.Add (actionName);
						foreach (string listName in action.UsedInLists) {
							if (!listActionItems.ContainsKey (listName))
								listActionItems[listName] = new List<string> ();
							listActionItems[listName].Add (actionName);
						}
					} else {
						if (!listActionItems.ContainsKey (ai.ParentProperty.Name))
							listActionItems[ai.ParentProperty.Name] = new List<string> ();
						listActionItems[ai.ParentProperty.Name].Add (actionName);
					}

					if (action.IsModifyingAction) {
						modifyingActions.Add (actionName);
					}

					actionNumber++;
				}
			}

			builder.AppendLine ("};");
			builder.AppendLine ();

			// Example: A0 modifies X and A1 reads X. OrderActions gives A1 position 0 and A0
			// position 1, and the descending sorts below emit A0 before A1.
			var actionOrder = OrderActions (createdActions, dependencies, actionNameToActionResult, modifyingActions);

			// Must use the original dependencies; the expanded result only feeds the Dependencies
			// output, not the ordering.
			var expDependencies = ExpandAllDependencies (dependencies, modifyingActions, actionNameToActionResult);

			createdActions.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2])); // Reverse order, as we reverse order in list
			string actionNames = String.Join (",", createdActions.Select (a => "'" + a + "'"));

			builder.AppendLine ("var ActionNames = [" + actionNames + "];");
			builder.AppendLine ();

			createdValidationActions.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2])); // Reverse order, as we reverse order in list
			string validationActionNames = String.Join (",", createdValidationActions.Select (a => "'" + a + "'"));
			builder.AppendLine ("var ValidationActionNames = [" + validationActionNames + "]");
			builder.AppendLine ();

			globalActionNames.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2])); // Reverse order, as we reverse order in list
			string globalActions = String.Join (",", globalActionNames.Select (a => "'" + a + "'"));
			builder.AppendLine ("var GlobalActionNames = [" + globalActions + "];");
			builder.AppendLine ();

			builder.AppendLine ("var ListActionNames = {");
			foreach (var listName in listActionItems.Keys) {
				var actions = listActionItems[listName];
				actions.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2]));
				var actionsNameString = String.Join (",", actions.Select (a => "'" + a + "'"));
				builder.AppendLine ("  '" + listName + "': [" + actionsNameString + "],");
			}
			builder.AppendLine ("};");
			builder.AppendLine ();

			// Keys with no parent become top-level entries; member keys are emitted nested under
			// the root whose name matches their ParentName.
			var roots = expDependencies.Keys.Where (d => String.IsNullOrEmpty (d.ParentName));

			builder.AppendLine ("var Dependencies =");
			builder.AppendLine ("{");
			bool first = true;
			foreach (var dep in roots) {
				if (!first)
					builder.AppendLine (",");
				builder.AppendLine ("  '" + dep.Name + "': {");

				builder.Append ("    'Dependencies': [");
				var depList = expDependencies[dep].ToList ();
				depList.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2]));
				builder.Append (String.Join (",", depList.Select (d => "Actions." + d)));
				builder.Append ("]");

				// Building with the two-argument constructor resets External to false, so Distinct
				// merges the internal and external variants of one member into a single child
				// entry.
				var children = expDependencies.Keys.Where (ld => ld.ParentName == dep.Name).Select (ld => new Dependency (ld.Name, ld.ParentName)).Distinct ();
				if (children.Any ()) {
					builder.Append (",");
					bool firstChild = true;
					foreach (var childDep in children) {
						// The variant with External set, whose actions fill the 'External' array.
						var internalChildDep = new Dependency (childDep.Name, childDep.ParentName, true);
						var hasInternal = expDependencies.ContainsKey (childDep);
						var hasExternal = expDependencies.ContainsKey (internalChildDep);
						if (!firstChild)
							builder.Append (",");
						builder.AppendLine ();
						builder.AppendLine ("    '" + childDep.Name + "': {");

						if (hasInternal) {
							builder.Append ("      'Internal': [");
							var internalChildDeps = expDependencies[childDep].ToList ();
							internalChildDeps.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2]));
							builder.Append (String.Join (",", internalChildDeps.Select (d => "Actions." + d)));
							builder.Append ("]");
							// The comma goes between the two arrays only when both are present.
							if (hasExternal)
								builder.Append (",");
						}

						if (hasExternal) {
							if (hasInternal) builder.AppendLine ();
							builder.Append ("      'External': [");
							var externalChildDeps = expDependencies[internalChildDep].ToList ();
							externalChildDeps.Sort ((a1, a2) => -actionOrder[a1].CompareTo (actionOrder[a2]));
							builder.Append (String.Join (",", externalChildDeps.Select (d => "Actions." + d)));
							builder.Append ("]");
						}

						builder.AppendLine ();
						builder.Append ("    }");
						firstChild = false;
					}
				}

				builder.AppendLine ();
				builder.Append ("  }");
				first = false;

			}
			builder.AppendLine ();
			builder.AppendLine ("};");

			var result = builder.ToString ();
			return result;
		}

		/// <summary>
		/// Expands every key separately, but shares one per-action cache across all keys, so each
		/// modifying action's downstream set is computed once.
		/// </summary>
		private static Dictionary<Dependency, HashSet<string>> ExpandAllDependencies (Dictionary<Dependency, HashSet<string>> dependencies, HashSet<string> modifyingActions, Dictionary<string, ActionItemResult> actionNameToActionResult) {
			var result = new Dictionary<Dependency, HashSet<string>> ();
			var actionDependencies = new Dictionary<string, HashSet<string>> ();

			foreach (var d in dependencies.Keys)
				result[d] = ExpandDependencies (d, actionDependencies, dependencies, modifyingActions, actionNameToActionResult);

			return result;
		}

		private static HashSet<string> ExpandDependencies (Dependency key, Dictionary<string, HashSet<string>> actionDependencies, Dictionary<Dependency, HashSet<string>> dependencies, HashSet<string> modifyingActions, Dictionary<string, ActionItemResult> actionNameToActionResult) {
			if (!dependencies.ContainsKey (key))
				return new HashSet<string> ();

			// Starts from the direct readers; only the modifying ones among them add more actions.
			var expDependencies = new HashSet<string> (dependencies[key]);
			foreach (var dependentActions in dependencies[key]) {
				if (!modifyingActions.Contains (dependentActions)) continue;

				// Example: X maps to {A0}, A0 modifies Y, and Y maps to {A1}. Expanding X gives
				// {A0, A1}.
				if (!actionDependencies.ContainsKey (dependentActions)) {
					// The empty placeholder is stored before recursing, so a cycle of modifying
					// actions ends there and yields a partial set instead of recursing forever.
					actionDependencies[dependentActions] = new HashSet<string> ();

					var action = actionNameToActionResult[dependentActions];
					// The identifier an action writes is keyed by its item's Name under its parent
					// list name, or with no parent for a top-level item.
					var indActionName = new Dependency { Name = action.ActionItem.Name, ParentName = ((IdentifierDefinition)action.ParentProperty)?.Name };
					var expandedActions = ExpandDependencies (indActionName, actionDependencies, dependencies, modifyingActions, actionNameToActionResult);
					if (indActionName.ParentName != null) {
						// The key built above has External false, so this adds the readers that
						// reach the same member through a member access.
						var invertedInternal = new Dependency { Name = indActionName.Name, ParentName = indActionName.ParentName, External = !indActionName.External };
						expandedActions.UnionWith (ExpandDependencies (invertedInternal, actionDependencies, dependencies, modifyingActions, actionNameToActionResult));
					}

					actionDependencies[dependentActions] = expandedActions;
				}

				// Add the dependeant actions for the action name.
				expDependencies.UnionWith (actionDependencies[dependentActions]);
			}

			return expDependencies;
		}



		/// <summary>
		/// Calculate an order for all the generated submission actions. This is done so that a dependeant action is executed after 
		/// the preceding actions.
		/// </summary>
		/// <param name="createdActions"></param>
		/// <param name="dependencies"></param>
		/// <param name="actionNameToActionItem"></param>
		/// <returns></returns>
		private static Dictionary<string, int> OrderActions (List<string> createdActions, Dictionary<Dependency, HashSet<string>> dependencies, Dictionary<string, ActionItemResult> actionNameToActionItem, HashSet<string> modifyingActions) {
			// A depth-first post-order numbering: every action's position is assigned only after
			// all actions reading what it modifies have been numbered.
			var orderedActions = new Dictionary<string, int> ();

			var unmarkedNodes = new HashSet<string> (createdActions);

			int icount = 0;
			while (unmarkedNodes.Count != 0) {
				// Each call to Visit removes at least this node, so the loop ends once every
				// created action is numbered.
				var node = unmarkedNodes.First ();
				Visit (node, ref icount, orderedActions, unmarkedNodes, dependencies, actionNameToActionItem, modifyingActions);
			}

			return orderedActions;
		}

		/// <summary>
		/// Visit an action dependant on its dependencies.
		/// </summary>
		/// <param name="actionName"></param>
		/// <param name="orderedActions"></param>
		/// <param name="unmarkedNodes"></param>
		/// <param name="dependencies"></param>
		/// <param name="actionNameToActionItem"></param>
		private static void Visit (string actionName, ref int pos, Dictionary<string, int> orderedActions, HashSet<string> unmarkedNodes, Dictionary<Dependency, HashSet<string>> dependencies, Dictionary<string, ActionItemResult> actionNameToActionItem, HashSet<string> modifyingActions) {
			// A node already numbered or in progress is skipped, so every action gets exactly one position.
			if (!unmarkedNodes.Contains (actionName))
				return;
			// Removing the node before visiting its dependents means a cycle reaching it again
			// returns early, which ends the recursion.
			unmarkedNodes.Remove (actionName);

			// Ignore non modifying actions.
			if (modifyingActions.Contains (actionName)) {
				var action = actionNameToActionItem[actionName];
				var indActionName = new Dependency { Name = action.ActionItem.Name, ParentName = ((IdentifierDefinition)action.ParentProperty)?.Name };
				// The readers of the identifier this action writes, with no parent or with an
				// internal parent, as in ExpandDependencies.
				IEnumerable<string> depResult = dependencies.ContainsKey (indActionName) ? dependencies[indActionName] : Enumerable.Empty<string> ();
				if (indActionName.ParentName != null) {
					// Also includes readers that access the same member through a member access.
					var invertedInternal = new Dependency { Name = indActionName.Name, ParentName = indActionName.ParentName, External = true };
					var invertedDepResult = dependencies.ContainsKey (invertedInternal) ? dependencies[invertedInternal] : Enumerable.Empty<string> ();
					depResult = depResult.Union (invertedDepResult);
				}


				// Visit all its dependees.
				foreach (string m in depResult) {
					Visit (m, ref pos, orderedActions, unmarkedNodes, dependencies, actionNameToActionItem, modifyingActions);
				}
			}


			unmarkedNodes.Remove (actionName);
			// The position is taken after the recursion, so dependents get lower numbers; the
			// descending sorts then put this action first.
			orderedActions.Add (actionName, pos++);
		}



		/// <summary>
		/// Parse using expression converter and return (the first result) as an Expr.
		/// </summary>
		/// <param name="expr"></param>
		/// <param name="parentListName"></param>
		/// <param name="ext"></param>
		/// <returns></returns>
		private static Expr ParseExpression (string expr, string parentListName, IExtensionIdentifierInfo ext) {
			// Stays null unless a scope was pushed, so the finally block pops only when a push
			// happened.
			ListProperty tmpList = null;
			try {
				if (parentListName != null) {
					tmpList = (ListProperty)ext.IdentifierScope.GetProperty (parentListName);
					// A temporary list named "Parent" with the same list type lets the expression
					// refer to the enclosing row's list as Parent.
					var parentTmpList = new ListProperty (ext, "Parent", "Parent", null, tmpList.MyListType, tmpList.IsConstant);
					ext.PushScope ();
					ext.IdentifierScope.PromoteList (parentTmpList);
				}

				// The parse runs inside the pushed scope, where the promoted Parent list is
				// visible.
				return ExpressionParser.ParseAndConvert (expr, SelfServiceExpressionConverterSettings, ext.IdentifierScope, StandardMethods.BuildRepository (), StandardClassTypes.BuildRepository (), null);
			} finally {
				if (tmpList != null)
					ext.PopScope ();
			}
		}

		private static IEnumerable<string> GenerateInlineValidatorReferences (SubmissionExtension ext) {
			foreach (ActionItemResult validatorResult in ext.AllActionItems.Where (a => a.ActionItem is InlineValidator)) {
				InlineValidator validator = validatorResult.ActionItem as InlineValidator;
				// Only the first inline validation action is used; First throws if a validator has
				// none.
				RunInlineValidationAction validatorAction = validator.InlineValidationActions.First ();

				bool isListPropertyValidation = validatorResult.ParentProperty != null;
				IEnumerable<int> pages;

				// A top-level validator's pages are the layout pages that list its name. A list
				// validator's pages come from the record type's validation pages that match both
				// the list name and the validator name.
				if (!isListPropertyValidation)
					pages = ext.Layout.Pages.Where (p => p.InlineValidations.Any (iv => iv.Name == validator.ValidatorName)).Select (p => p.PageNumber);
				else
					pages = validatorResult.ParentProperty.MyRecordType.InlineValidationPages
										   .Where (p => p.InlineValidators.Any (iv => iv.ListName == validatorResult.ParentProperty.Name && iv.ValidatorName == validator.ValidatorName))
										   .Select (p => p.PageNumber);

				// For example pages 1 and 3 give "[1,3]"; no matching pages give "[]".
				string pagesAsString = "[" + string.Join (",", pages.Select (p => p.ToString ())) + "]";
				JavaScriptExpressionGenerator jsc = new JavaScriptExpressionGenerator (ext, isListPropertyValidation);
				// Reduces the validation expression to one JavaScript expression string; the list
				// flag is passed to the generator so that record-level references are handled for
				// list rows.
				string validationJsValue = ExpressionIteratorTDBU.Reduce<JavaScriptExpressionGenerator.State, string> (validatorAction.Expression, jsc, new JavaScriptExpressionGenerator.State ());
				string validationFunction = $"function (recordArgs) {{ var tmp = {validationJsValue}; return tmp; }}";

				// The entry key comes from the action's Id for the parent list name, or null when
				// there is none. ListName is likewise empty for a top-level validator.
				yield return $@"       {validatorAction.Id (((IdentifierDefinition)validatorResult.ParentProperty)?.Name)} : {{ Pages : {pagesAsString}, Property : '{validator.ForProperty}', ListName : '{((IdentifierDefinition)validatorResult.ParentProperty)?.Name}', ValidationFunction : {validationFunction}, }}";
			}
		}

		public static string GetInlineValidatorsJavaScript (SubmissionExtension ext) {

			// Declaration (and definition) of validation functions
			var validationDeclarationBuilder = new StringBuilder ();
			validationDeclarationBuilder.AppendLine ("var InlineValidations =");
			validationDeclarationBuilder.AppendLine ("{");
			bool first = true;
			// The iterator is lazy, so each entry is generated as the loop reaches it; entries are
			// joined with a comma and a line break.
			foreach (string validatorToken in GenerateInlineValidatorReferences (ext)) {
				if (!first) validationDeclarationBuilder.AppendLine (",");
				validationDeclarationBuilder.Append (validatorToken);
				first = false;
			}

			validationDeclarationBuilder.AppendLine ("};");
			return validationDeclarationBuilder.ToString ();
		}
	}
}
