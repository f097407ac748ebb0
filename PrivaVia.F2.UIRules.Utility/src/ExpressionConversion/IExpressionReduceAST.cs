/*
 * Callback contracts for folding a position-annotated expression tree, with one method per node
 * kind. In the single-type form each child arrives already reduced to T, so children must be
 * reduced before their parent is called.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    using PosInfoExpr = PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo>;

    public interface IExpressionReduceAST<T>
    {
        T Constant(PosInfoExpr.Constant c);

        T Identifier(PosInfoExpr.Identifier id);

        T Unary(PosInfoExpr.Unary u, T operand); // result is simply of type T

        T Binary(PosInfoExpr.Binary b, T left, T right); // result is simply of type T

        T MemberAccess(PosInfoExpr.MemberAccess m, T left); // result is simply of type T

        T Invocation(PosInfoExpr.Invocation i, T reference, IReadOnlyList<T> parameters);

        T Indexer(PosInfoExpr.Indexer i, T reference, IReadOnlyList<T> parameters);

        /// <summary>
        /// The lambda body is not reduced first: parameters come as names and the body as the raw
        /// expression, so the implementer decides how to handle it.
        /// </summary>
        T Lambda(PosInfoExpr.Lambda l, IReadOnlyList<string> parameters, PosInfoExpr expr);

        T IfThenElse(PosInfoExpr.IfThenElse ifElse, T condition, T trueExpr, T falseExpr); // result is simply of type T
        /// <summary>
        /// Each assignment pairs a member name with its reduced value, keeping the list's order.
        /// </summary>
        T ObjectInitializer(PosInfoExpr.ObjectInitializer objectInitializer, IReadOnlyList<(string Name, T Expr)> assignments); // result is simply of type T
    }

    /// <summary>
    /// Here each child arrives as a function of an input, so the implementer can skip a child,
    /// evaluate it several times, or pass it an input other than its own.
    /// </summary>
    public interface IExpressionReduceAST<Ti, To>
    {
        To Constant(PosInfoExpr.Constant c, Ti input);

        To Identifier(PosInfoExpr.Identifier id, Ti input);

        To Unary(PosInfoExpr.Unary u, Ti input, Func<Ti, To> operand);

        To Binary(PosInfoExpr.Binary b, Ti input, Func<Ti, To> left, Func<Ti, To> right);

        To MemberAccess(PosInfoExpr.MemberAccess m, Ti input, Func<Ti, To> expr);

        To Invocation(PosInfoExpr.Invocation i, Ti input, Func<Ti, To> reference, IReadOnlyList<Func<Ti, To>> parameters);

        To Indexer(PosInfoExpr.Indexer i, Ti input, Func<Ti, To> reference, IReadOnlyList<Func<Ti, To>> parameters);

        /// <summary>
        /// Parameters arrive as parameter objects rather than plain names.
        /// </summary>
        To Lambda(PosInfoExpr.Lambda l, Ti input, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, PosInfoExpr expr);

        To IfThenElse(PosInfoExpr.IfThenElse ifElse, Ti input, Func<Ti, To> condition, Func<Ti, To> trueExpr, Func<Ti, To> falseExpr);

        To ObjectInitializer(PosInfoExpr.ObjectInitializer objectInitializer, Ti input, IReadOnlyList<(string Name, Func<Ti, To> Expr)> assignments);
    }
}
