using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    using Expr = PrivaVia.F2.UIRules.AST.Expr<PosInfo>;

    /// <summary>
    /// Bottom-up fold: each child node is reduced first, and the results are passed in already
    /// computed.
    /// </summary>
    public interface IExpressionReduceAST<T>
    {
        T Constant(Expr.Constant c);

        T Identifier(Expr.Identifier id);

        T Unary(Expr.Unary u, T operand); // result is simply of type T

        T Binary(Expr.Binary b, T left, T right); // result is simply of type T

        T MemberAccess(Expr.MemberAccess m, T left); // result is simply of type T

        T Invocation(Expr.Invocation i, T reference, IReadOnlyList<T> parameters);

        T Indexer(Expr.Indexer i, T reference, IReadOnlyList<T> parameters);

        /// <summary>
        /// The lambda body arrives unreduced as an Expr, so the implementation decides whether and
        /// how to reduce it.
        /// </summary>
        T Lambda(Expr.Lambda l, IReadOnlyList<string> parameters, Expr expr);

        T IfThenElse(Expr.IfThenElse ifElse, T condition, T trueExpr, T falseExpr); // result is simply of type T
        T ObjectInitializer(Expr.ObjectInitializer objectInitializer, IReadOnlyList<(string Name, T Expr)> assignments); // result is simply of type T
    }

    /// <summary>
    /// Top-down fold: children come as functions of an input, so an implementation can choose which
    /// to evaluate and with what input.
    /// </summary>
    public interface IExpressionReduceAST<Ti, To>
    {
        To Constant(Expr.Constant c, Ti input);

        To Identifier(Expr.Identifier id, Ti input);

        To Unary(Expr.Unary u, Ti input, Func<Ti, To> operand);

        To Binary(Expr.Binary b, Ti input, Func<Ti, To> left, Func<Ti, To> right);

        To MemberAccess(Expr.MemberAccess m, Ti input, Func<Ti, To> expr);

        To Invocation(Expr.Invocation i, Ti input, Func<Ti, To> reference, IReadOnlyList<Func<Ti, To>> parameters);

        To Indexer(Expr.Indexer i, Ti input, Func<Ti, To> reference, IReadOnlyList<Func<Ti, To>> parameters);

        To Lambda(Expr.Lambda l, Ti input, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr);

        /// <summary>
        /// Branches are passed as functions, so an implementation can evaluate only the branch the
        /// condition selects.
        /// </summary>
        To IfThenElse(Expr.IfThenElse ifElse, Ti input, Func<Ti, To> condition, Func<Ti, To> trueExpr, Func<Ti, To> falseExpr);

        To ObjectInitializer(Expr.ObjectInitializer objectInitializer, Ti input, IReadOnlyList<(string Name, Func<Ti, To> Expr)> assignments);
    }
}
