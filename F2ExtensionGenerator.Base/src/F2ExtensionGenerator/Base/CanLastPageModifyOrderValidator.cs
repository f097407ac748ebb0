/*
 * Walks a rule expression with ExpressionIterator.Reduce and reports whether it depends on any of
 * the given last-page properties. Each node's result is the OR of its children's results. Property
 * identifiers are looked up in the name set, and other identifiers are followed into their
 * variable's own expression. Lambda bodies are not searched.
 */
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base
{
    public class CanLastPageModifyOrderValidator : PrivaVia.F2.UIRules.Utility.IExpressionReduce<bool>
    {
        /// <summary>
        /// Resolves whether a name is a property or a variable.
        /// </summary>
        private IExtensionIdentifierInfo Extension;
        /// <summary>
        /// The property names that count as last-page data; matching is exact and case-sensitive
        /// under the default comparer.
        /// </summary>
        private HashSet<string> LastPagePropertyNames;

        /// <summary>
        /// Reduce all branches of ternary expressions, because we need to do name resolving in all branches.
        /// </summary>
        public bool LazyEvaluateBranches => false;

        public CanLastPageModifyOrderValidator(IExtensionIdentifierInfo ext, IEnumerable<string> lastPagePropertyNames)
        {
            Extension = ext;
            LastPagePropertyNames = new HashSet<string>(lastPagePropertyNames);
        }

        public bool Constant(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Constant c)
        {
            // A literal never refers to a property.
            return false;
        }

        public bool Identifier(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Identifier id)
        {
            return IdentifierValidation(id.Item);
        }

        public bool Binary(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Binary b, bool left, bool right)
        {
            // A binary operation depends on a property if either operand does.
            return left || right;
        }

        public bool ConvertTo(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.ConvertTo c, bool operand)
        {
            return operand;
        }

        public bool Unary(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Unary u, bool operand)
        {
            return operand;
        }

        public bool MemberAccess(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.MemberAccess m, bool left)
        {
            return left;
        }

        public bool Invocation(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Invocation i, bool reference, IReadOnlyList<bool> parameters)
        {
            // A call counts if its target or any argument refers to a last-page property.
            return reference || parameters.Any(p => p);
        }

        public bool Indexer(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Indexer i, bool reference, IReadOnlyList<bool> parameters)
        {
            return reference || parameters.Any(p => p);
        }

        public bool Lambda(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Lambda l,
            IReadOnlyList<PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Lambda.LambdaParameter> parameters, PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr expr)
        {
            // For simple filter we can safely ignore all lambdas because we are only looking for variables of the LastPage extension.
            return false;
        }

        public bool UnboundLambda(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.UnboundLambda l, IReadOnlyList<string> parameters, PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo> expr)
        {
            // Unbound lambdas cannot be reduced here, so the walk aborts with an
            // EvaluationException.
            throw new PrivaVia.F2.UIRules.Utility.EvaluationException($"Cannot evaluate unbound lambda expression '{expr}'.");
        }

        public bool IfThenElse(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.IfThenElse ifElse, bool condition, PrivaVia.F2.UIRules.Utility.Types.BranchResult<bool> trueExpr, PrivaVia.F2.UIRules.Utility.Types.BranchResult<bool> falseExpr)
        {
            // Both branches have already been reduced, because LazyEvaluateBranches is false, so a
            // property reference in the condition or either branch makes the result true.
            if (condition || trueExpr.Value)
                return true;

            return falseExpr.Value;
        }

        public bool ObjectInitializer(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.ObjectInitializer objectInitializer, IReadOnlyList<(string, bool)> assignments)
        {
            // Unlike the other nodes this needs every assigned value to be true, and an
            // initializer with no assignments gives true, since All on an empty list is true.
            return assignments.All(a => a.Item2);
        }

        private bool IdentifierValidation(string identifierName)
        {
            // A property yields true only when it is in the last-page set.
            if(Extension.IdentifierScope.IsProperty(identifierName))
                return LastPagePropertyNames.Contains(identifierName);

            // A non-property name must be a Variable; its action expression is reduced with this
            // same validator, so dependencies through chains of variables are found.
            return PrivaVia.F2.UIRules.Utility.ExpressionIterator.Reduce(((Specification.Variables.Variable)Extension.IdentifierScope.GetVariable(identifierName)).Action.Expression, this);
        }
    }
}
