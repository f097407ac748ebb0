/*
 * Two visitor contracts for reducing an expression tree to a result. In the single-type form, a
 * node's children are already reduced to T when its callback runs. The exceptions are lambda
 * bodies, which arrive unreduced, and if-then-else branches, which arrive as BranchResult<T>
 * values. In the two-type form every callback also gets an input, and children come as functions
 * from input to result, so each callback chooses whether, when and with which input a child is
 * reduced.
 */
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
    public interface IExpressionReduce<T>
    {
        T Constant(Constant c);
        T Identifier(Expr.Identifier id);
        T ConvertTo(ConvertTo c, T operand);
        T Unary(Unary u, T operand);
        T Binary(Binary b, T left, T right);
        T MemberAccess(MemberAccess m, T left);
        T Invocation(Invocation i, T reference, IReadOnlyList<T> parameters);
        T Indexer(Indexer i, T reference, IReadOnlyList<T> parameters);
        /// <summary>
        /// The lambda body stays an unreduced expression, so the implementer decides how its
        /// parameters are bound; the unbound form carries only parameter names and a
        /// position-annotated body.
        /// </summary>
        T Lambda(Lambda l, IReadOnlyList<Lambda.LambdaParameter> parameters, Expr expr);
        T UnboundLambda(UnboundLambda l, IReadOnlyList<string> parameters, Expr<PosInfo> expr);
        T IfThenElse(IfThenElse ifElse, T condition, BranchResult<T> trueExpr, BranchResult<T> falseExpr);
        T ObjectInitializer(ObjectInitializer objectInitializer, IReadOnlyList<(string, T)> assignments);

        bool LazyEvaluateBranches { get; }
    }

    public interface IExpressionReduce<Ti, To>
    {
        To Constant(Constant c, Ti input);
        To Identifier(Expr.Identifier id, Ti input);
        To ConvertTo(ConvertTo c, Ti input, Func<Ti, To> operand);
        To Unary(Unary u, Ti input, Func<Ti, To> operand);
        To Binary(Binary b, Ti input, Func<Ti, To> left, Func<Ti, To> right);
        To MemberAccess(MemberAccess m, Ti input, Func<Ti, To> expr);
        To Invocation(Invocation i, Ti input, Func<Ti, To> reference, IReadOnlyList<Func<Ti, To>> parameters);
        To Indexer(Indexer i, Ti input, Func<Ti, To> reference, IReadOnlyList<Func<Ti, To>> parameters);
        To Lambda(Lambda l, Ti input, IReadOnlyList<Lambda.LambdaParameter> parameters, Expr expr);
        To IfThenElse(IfThenElse ifElse, Ti input, Func<Ti, To> condition, Func<Ti, To> trueExpr, Func<Ti, To> falseExpr);
        To ObjectInitializer(ObjectInitializer objectInitializer, Ti input, IReadOnlyList<(string, Func<Ti, To>)> assignments);
    }
}
