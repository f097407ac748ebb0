/*
 * Merges the item-visibility actions of one enumeration or set property, or a single "all items"
 * action, into one generated JavaScript call to Actions.SetItemsVisible. Validate checks that the
 * property exists and is an enumeration or set. It also checks that every listed item belongs to
 * that enumeration, and it rejects mixing the "all" action with per-item actions. GetAction pushes
 * a scope for the list property when a parent is given. GetActionScoped then emits one entry per
 * item group, pairing a JavaScript expression with the items it controls.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CuttingEdge.Conditions;
using F2ExtensionGenerator.Base;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    public class SetItemsCombinedVisibleAction : Action
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SetItemsCombinedVisibleAction));

        public override string ElementName
        {
            get { return "ItemVisible"; }
        }

        public override ExpressionType ExpectedExpressionType
        {
            // The combined action has no expression of its own: the base constructor receives
            // null, and only the member actions carry expressions.
            get { return ExpressionType.UnknownType; }
        }

        public override String ValidationErrorContext
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public List<SetItemVisibleAction> ItemVisibleActions { get; set; }
        public SetAllItemsVisibleAction AllAction { get; set; }

        public override bool IsModifyingAction
        {
            get { return true; }
        }

        public SetItemsCombinedVisibleAction(IExtensionIdentifierInfo identifierInfo, string propertyName, List<SetItemVisibleAction> items,
            SetAllItemsVisibleAction allAction, string recordName)
            : base(identifierInfo, propertyName, null, recordName)
        {
            Condition.Requires("items").IsNotNull();
            ItemVisibleActions = items;
            AllAction = allAction;
        }

        /// <summary>
        /// Parsing is left to the member actions, whose expressions GetActionScoped converts to
        /// JavaScript.
        /// </summary>
        public override void ParseExpression(ListProperty parentProperty)
        {
            // Nothing to do here
        }

        public override List<Identifier> GetExpressionDependencyIdentifiers()
        {
            // Identifiers from every member action are concatenated; SelectMany and AddRange keep
            // duplicates.
            List<Identifier> result = ItemVisibleActions.SelectMany(a => a.GetExpressionDependencyIdentifiers()).ToList();

            if (AllAction != null)
                result.AddRange(AllAction.GetExpressionDependencyIdentifiers());
            return result;
        }

        public override void Validate(List<string> errors)
        {
            base.Validate(errors);

            // Failures while looking up the property or its items are logged and turned into a
            // validation error, so Validate reports through errors instead of throwing.
            try
            {
                PrivaVia.F2.UIRules.Utility.Property prop = IdentifierInfo.IdentifierScope.GetProperty(PropertyName);
                if (prop != null)
                {
                    // itemList stays null for a type that is neither enumeration nor set, which
                    // skips the item-name check once the type error has been recorded.
                    HashSet<string> itemList = null;
                    var enumType = prop.Type as EnumerationType;
                    if (enumType != null)
                    {
                        itemList = new HashSet<string>(enumType.Items.Select(i => i.Value));
                    }
                    else
                    {
                        var setType = prop.Type as SetType;
                        if (setType != null)
                        {
                            itemList = new HashSet<string>(setType.Enumeration.Items.Select(i => i.Value));
                        }
                        else
                        {
                            errors.Add(String.Format("Property '{0}' must be an enumeration type when applying item visibility. Type was '{1}'.",
                                PropertyName, prop.Type));
                        }
                    }

                    if (itemList != null)
                    {
                        foreach (SetItemVisibleAction itemAction in ItemVisibleActions)
                        {
                            // An action without values is the else action covering unlisted items,
                            // so it has no item names to check.
                            if (itemAction.ValuesArray == null) continue;
                            foreach (var str in itemAction.ValuesArray)
                            {
                                // Names are compared exactly after the trimming done by
                                // SetItemVisibleAction, e.g. Values "Red, Blue" is checked as
                                // "Red" and "Blue".
                                if (!itemList.Contains(str))
                                    errors.Add("Unknown enumeration item '" + str + "' in item visibility for property '" + PropertyName + "'.");
                            }
                        }
                    }

                    if (AllAction != null)
                    {
                        if (ItemVisibleActions.Count > 0)
                            errors.Add("The general 'all' visibility expression cannot be combined with other types of item visibility expressions.");
                    }
                }
                else
                    errors.Add("Unknown property '" + PropertyName + "'.");
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error during validation of item visibility for property '" + PropertyName + "'", ex);
                errors.Add("Unexpected error during validation of item visibility for property '" + PropertyName + "': " + ex.Message);
            }
        }

        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            try
            {
                // Inside a list, the list's record type is promoted into a fresh scope so
                // identifiers resolve against the record; the finally block pops it even when
                // generation throws, keeping push and pop paired.
                if (parentProperty != null)
                {
                    IdentifierInfo.PushScope();
                    IdentifierInfo.IdentifierScope.PromoteList(parentProperty);
                }
                return GetActionScoped(identifierInfo, parentProperty);
            }
            finally
            {
                if (parentProperty != null)
                {
                    IdentifierInfo.PopScope();
                }
            }
        }

        private string GetActionScoped(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            StringBuilder build = new StringBuilder("");

            // This relies on Validate having accepted the property, because any type that is not
            // an EnumerationType is cast to SetType.
            var prop = (Properties.Property) identifierInfo.IdentifierScope.GetProperty(PropertyName);

            // Get the enumeration from the property type.
            EnumerationType enumType = prop.Type is EnumerationType
                ? (EnumerationType) prop.Type
                : ((SetType) prop.Type).Enumeration;

            if (AllAction == null)
            {
                // valueMap starts with every item, and each explicitly listed item is removed. For
                // items A, B and C, an action listing A with expression e1 plus an else action e2
                // produce { expr: (e1), items: ['A'] } and { expr: (e2), items: ['B','C'] }.
                HashSet<string> valueMap =
                    new HashSet<string>(enumType.Items.Select(i => i.Value));
                string elseCondition = null;

                // enumerate all used labels, and remove them from the value map
                foreach (var itemAction in ItemVisibleActions)
                {
                    if (itemAction.ValuesArray != null)
                    {
                        var expr = itemAction.GetExpressionAsJavaScript(identifierInfo, parentProperty != null);

                        var values = "[" +
                                     String.Join(",", itemAction.ValuesArray.Select(i => "'" + i + "'").ToArray()) +
                                     "]";

                        build.Append(
                            "\n      { expr: (" + expr + "), items: " + values + " },");

                        foreach (String value in itemAction.ValuesArray)
                        {
                            valueMap.Remove(value);
                        }
                    }
                    else // Is else action
                    {
                        // When several else actions exist, the last one processed supplies the
                        // condition.
                        elseCondition = itemAction.GetExpressionAsJavaScript(identifierInfo, parentProperty != null);
                    }
                }

                // Leftover items get an entry with the else condition, or with true when no else
                // action exists. If every item was listed, no else entry is emitted even when an
                // else action is present.
                if (valueMap.Count > 0)
                {
                    elseCondition = elseCondition ?? "true";

                    string values = "[" +
                                    String.Join(",", valueMap.Select(i => "'" + i + "'").ToArray()) + "]";

                    build.Append(
                        "\n      { expr: (" + elseCondition + "), items: " + values + " },");
                }
            }
            else // Handle 'all'
            {
                // The "all" case emits a single entry keyed lambda rather than expr, covering
                // every enumeration item.
                var expr = AllAction.GetExpressionAsJavaScript(identifierInfo, parentProperty != null);

                var values = "[" +
                             String.Join(",", enumType.Items.Select(i => "'" + i.Value + "'").ToArray()) + "]";

                build.Append(
                    "\n      { lambda: (" + expr + "), items: " + values + " },");
            }

            // Better safe than sorry, null-coalesced in case something poor happens
            string displayType = prop.DisplayType?.JavaScriptName ?? "Set";

            string result;
            // Inside a list property, the call is repeated for each record returned by
            // GetRecordArgsString and receives recordArgs; at top level that argument is omitted.
            // Each entry ends with a comma and is wrapped in square brackets here.
            if (parentProperty != null)
                result = "$.each(" + GetRecordArgsString(parentProperty.Name) +
                         ", function(index, recordArgs) { Actions.SetItemsVisible('" + PropertyName + "', [" + build +
                         "], '" + displayType + "', recordArgs); });";
            else
                result = "Actions.SetItemsVisible('" + PropertyName + "', [" + build + "], '" + displayType + "');";

            return result;
        }
    }
}
