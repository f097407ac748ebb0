/*
 * Models the visibility rule for one property and emits the JavaScript that applies it. The rule's
 * own boolean expression can be narrowed by conditions that come from enclosing layout elements,
 * pages and parent lists. ApplyAdditionalExpressions checks each of these conditions and folds
 * them into Expr once. GetAction then renders the result, running it for each record of a parent
 * list when one is given. Parse and type errors are handed to the identifier info's error handler
 * rather than being thrown from the merge itself.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using CuttingEdge.Conditions;
using F2ExtensionGenerator.Base.Parser;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    public class SetVisibleAction : Action
    {
        /// <summary>
        /// Hides the base constant with new; ElementName returns it so that callers holding a base
        /// reference still get Visible.
        /// </summary>
        public new const string XmlName = "Visible";
        public override string ElementName => XmlName;
        /// <summary>
        /// Conditions from enclosing layout elements; when the property sits in a record,
        /// ParentName names the record type each condition belongs to.
        /// </summary>
        public List<AdditionalExprContext> LayoutExpressions { get; set; } = new List<AdditionalExprContext>();

        /// <summary>
        /// Conditions from pages; PageNumber appears only in error messages.
        /// </summary>
        public List<AdditionalExprContext> PageExpressions { get; set; } = new List<AdditionalExprContext>();
        
        /// <summary>
        /// Conditions from parent lists, used only when ApplyAdditionalExpressions receives a
        /// parent property.
        /// </summary>
        public List<AdditionalExprContext> ParentListExpressions { get; set; } = new List<AdditionalExprContext>();

        /// <summary>
        /// Set only after Expr has been rewritten, so repeated calls cannot wrap the conditions
        /// twice; if an exception escapes the merge, the flag stays false.
        /// </summary>
        private bool AdditionalExpressionsApplied { get; set; }

        public override ExpressionType ExpectedExpressionType => ExpressionType.BoolType;
        public override string ValidationErrorContext => "The visibility expression for '" + PropertyName + "'";

        /// <summary>
        /// Get-only, assigned once in the constructor.
        /// </summary>
        public override bool IsModifyingAction { get; }

        public SetVisibleAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string recordName, bool isModifyingAction) : base(identifierInfo, propertyName, expr, recordName)
        {
            IsModifyingAction = isModifyingAction;
        }

        /// <summary>
        /// With a parent list, the expression is converted for record context and evaluated inside
        /// $.each over the record arguments, so each record gets its own visibility. Without one,
        /// it is evaluated once and applied to the property directly.
        /// </summary>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            var expression = GetExpressionAsJavaScript(identifierInfo, parentProperty != null);

            if (parentProperty != null)
                return $"$.each({GetRecordArgsString(parentProperty.Name)}, function(index, recordArgs) {{ var tmp = {expression}; Actions.SetVisible('{PropertyName}', tmp, recordArgs); }});";

            return $"var tmp = {expression}; Actions.SetVisible('{PropertyName}', tmp);";
        }

        public void ApplyAdditionalExpressions(ListProperty parentProperty = null)
        {
            if (AdditionalExpressionsApplied)
                return; //Nothing changed

            try
            {
                // A copy of the parent list, renamed Parent, is promoted in a new scope so every
                // expression checked below can refer to it; the finally block pops that scope
                // again.
                if (parentProperty != null)
                {
                    var parentCopy = new ListProperty(IdentifierInfo, "Parent", "Parent", null, parentProperty.MyListType, parentProperty.IsConstant);
                    IdentifierInfo.PushScope();
                    IdentifierInfo.IdentifierScope.PromoteList(parentCopy);
                }

                if (!string.IsNullOrEmpty(Expr))
                {
                    ParseAndVeriyExpression(Expr, "Visibility expression for the property '" + PropertyName + "'" + (RecordName != null ? " in the record type '" + RecordName + "'" : string.Empty));
                }

                // The property's own condition is parenthesised so that an OR inside it binds
                // before the AND joins below; an empty Expr contributes nothing.
                string expr = !string.IsNullOrEmpty(Expr) ? "(" + Expr + ")" : null;
                string layoutExpr = null;
                string pageExpr = null;
                string parentListExpr = null;

                // When every layout condition is literally (true), compared ignoring case, the
                // conditions are neither parsed nor combined, and the layout part is just (true).
                if (LayoutExpressions.Count > 0 && LayoutExpressions.All(le => le.AdditionalExpr.Equals("(true)", StringComparison.OrdinalIgnoreCase)))
                {
                    layoutExpr = "(true)";
                }
                else if (LayoutExpressions.Count > 0)
                {
                    foreach (var le in LayoutExpressions)
                    {
                        ParseAndVeriyExpression(le.AdditionalExpr, "Visibility expression for layoutelement containing the property '" + PropertyName + "'" + (le.ParentName != null ? " in the ListField for '" + le.ParentName + "'" : string.Empty));
                    }

                    // Outside a record the property is visible if any layout allows it, so
                    // conditions A and B become ((A) OR (B)).
                    if (RecordName == null)
                        layoutExpr = "(" + string.Join(" OR ", LayoutExpressions.Select(l => "(" + l.AdditionalExpr + ")")) + ")";
                    else
                    {
                        // Complex if inside a record. There will be multiple layouts for each record
                        // so we group them into one layout for each recordtype. (X1 OR X2) AND (Y)
                        var recordLayoutExpressions = new Dictionary<string, string>(); // Parentname, Expression
                        // Example: the entries (R1, X1), (R1, X2) and (R2, Y) group into R1 → 'X1
                        // OR X2' and R2 → 'Y'. That gives (!(__ParentName = 'R1' AND !(X1 OR X2))
                        // AND !(__ParentName = 'R2' AND !(Y))), where each clause only constrains
                        // records whose __ParentName matches.
                        foreach (var l in LayoutExpressions)
                        {
                            if (recordLayoutExpressions.TryGetValue(l.ParentName, out string layoutExpression))
                                recordLayoutExpressions[l.ParentName] = layoutExpression + " OR " + l.AdditionalExpr;
                            else
                                recordLayoutExpressions.Add(l.ParentName, l.AdditionalExpr);
                        }

                        layoutExpr = "(" + string.Join(" AND ", recordLayoutExpressions.Select(l => "!(__ParentName = '" + l.Key + "' AND !(" + l.Value + "))")) + ")";
                    }
                }

                if (PageExpressions.Count > 0)
                {
                    foreach (var p in PageExpressions)
                    {
                        ParseAndVeriyExpression(p.AdditionalExpr, $"Visibility expression for Page {p.PageNumber}");
                    }

                    if (RecordName == null)
                        pageExpr = "(" + string.Join(" OR ", PageExpressions.Select(p => "(" + p.AdditionalExpr + ")")) + ")";
                    else
                    {
                        // Same grouping as for layouts, done here with GroupBy; the PageNumber of
                        // each group's first entry is carried along but never enters the generated
                        // text.
                        var recordPageExpressions = PageExpressions.GroupBy(page => page.ParentName).Select(grp => new AdditionalExprContext(string.Join(" OR ", grp.Select(page => page.AdditionalExpr)), grp.Select(page => page.PageNumber).First(), grp.Key));
                        pageExpr = "(" + string.Join(" AND ", recordPageExpressions.Select(p => "!(__ParentName = '" + p.ParentName + "' AND !(" + p.AdditionalExpr + "))")) + ")";
                    }
                }

                if (parentProperty != null)
                {
                    foreach (var lc in ParentListExpressions)
                    {
                        ParseAndVeriyExpression(lc.AdditionalExpr, $"Visibility expression for list {lc.ParentName} inside record scope.");
                    }
                    // DefaultIfEmpty turns an empty list into a single null entry, which
                    // string.Join writes as an empty string, so having no parent-list conditions
                    // leaves parentListExpr null.
                    var parentListValue = string.Join(" OR ", ParentListExpressions.Select(va => "(" + va.AdditionalExpr + ")").DefaultIfEmpty());
                    parentListExpr = string.IsNullOrEmpty(parentListValue) ? null : "(" + parentListValue + ")";
                }

                // OfType<string> drops the null parts. For example, own condition A plus layout
                // condition L gives '(A) AND ((L))', and when nothing is set at all Expr becomes
                // the empty string.
                Expr = string.Join(" AND ", new[] { expr, layoutExpr, pageExpr, parentListExpr }.OfType<string>());
                AdditionalExpressionsApplied = true;
            }
            finally
            {
                if (parentProperty != null)
                    IdentifierInfo.PopScope();
            }
        }

        /// <summary>
        /// Parses against the current scope, which includes Parent while ApplyAdditionalExpressions
        /// has pushed it, and requires a boolean result. An EvaluationException from either step
        /// goes to the error handler instead of leaving this method.
        /// </summary>
        private void ParseAndVeriyExpression(string exprStr, string errorContext)
        {
            try
            {
                var expr = PrivaVia.F2.UIRules.Utility.ExpressionParser.ParseAndConvert(
                    exprStr,
                    PrivaVia.F2.SelfService.Common.SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings,
                    IdentifierInfo.IdentifierScope,
                    PrivaVia.F2.UIRules.Utility.Methods.StandardMethods.BuildRepository(),
                    PrivaVia.F2.UIRules.Utility.Types.StandardClassTypes.BuildRepository(),
                    null);

                ExtensionValidator.VerifyExpressionType(ExpressionType.BoolType, expr, errorContext, IdentifierInfo.IdentifierScope);
            }
            catch (PrivaVia.F2.UIRules.Utility.EvaluationException e)
            {
                IdentifierInfo.ErrorHandler.handleException(e);
            }
        }
        /// <summary>
        /// Value type carrying one extra condition together with its page number and owning parent
        /// name; which fields matter depends on the list that holds it.
        /// </summary>
        public struct AdditionalExprContext
        {
            public string AdditionalExpr { get; set; }
            public int PageNumber { get; set; }
            public string ParentName { get; set; }

            public AdditionalExprContext(string expr, int pageNumber, string parentName)
            {
                AdditionalExpr = expr;
                PageNumber = pageNumber;
                ParentName = parentName;
            }
        }
    }
}
