/*
 * Walks an Expr<PosInfo> tree bottom-up and folds it into one value of type T through an
 * IExpressionReduceAST<T> visitor. Reduce checks which union case the node is, casts to it and
 * hands off to a private helper. Each helper reduces the child expressions recursively first, then
 * passes the node plus the child results to the matching visitor method. Lambdas are the
 * exception: their parameters and body reach the visitor unreduced.
 */
using System;
using System.Linq;
using PrivaVia.F2.UIRules.AST;
using CuttingEdge.Conditions;
using PosInfoExpr = PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo>;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    /// <summary>
    /// Iterates an expression following the Expr DU.
    /// </summary>
    public static class ExpressionIterator
    {
        /// <summary>
        /// Extension entry point that rejects a null visitor before any work. Recursion depth grows
        /// with the depth of the tree.
        /// </summary>
        public static T Reduce<T>(this PosInfoExpr expr, IExpressionReduceAST<T> visitor)
        {
            Condition.Requires(visitor, nameof(visitor)).IsNotNull();

            if (expr.IsConstant) return Constant((PosInfoExpr.Constant)expr, visitor);
            if (expr.IsIdentifier) return Identifier((PosInfoExpr.Identifier)expr, visitor);
            if (expr.IsUnary) return Unary((PosInfoExpr.Unary)expr, visitor);
            if (expr.IsBinary) return Binary((PosInfoExpr.Binary)expr, visitor);
            if (expr.IsMemberAccess) return MemberAccess((PosInfoExpr.MemberAccess)expr, visitor);
            if (expr.IsInvocation) return Invocation((PosInfoExpr.Invocation)expr, visitor);
            if (expr.IsIndexer) return Indexer((PosInfoExpr.Indexer)expr, visitor);
            if (expr.IsLambda) return Lambda((PosInfoExpr.Lambda)expr, visitor);
            if (expr.IsIfThenElse) return IfThenElse((PosInfoExpr.IfThenElse)expr, visitor);
            if (expr.IsObjectInitializer) return ObjectInitializer((PosInfoExpr.ObjectInitializer)expr, visitor);
            // Reached only for a case that none of the checks above cover.
            throw new System.InvalidOperationException("Unhandled type of expression: " + expr.ToString());
        }

        private static T Constant<T>(PosInfoExpr.Constant c, IExpressionReduceAST<T> visitor) => visitor.Constant(c);

        private static T Identifier<T>(PosInfoExpr.Identifier id, IExpressionReduceAST<T> visitor) => visitor.Identifier(id);

        private static T Unary<T>(PosInfoExpr.Unary u, IExpressionReduceAST<T> visitor)
        {
            // The operand is reduced before the visitor sees the node, so the visitor receives a
            // finished T rather than the child expression.
            var expr = Reduce(u.expr, visitor);
            return visitor.Unary(u, expr);
        }

        private static T Binary<T>(PosInfoExpr.Binary b, IExpressionReduceAST<T> visitor)
        {
            // Left is reduced before right, so a visitor with side effects, such as one writing to
            // a stream, sees them in that order.
            var left = Reduce(b.leftExpr, visitor);
            var right = Reduce(b.rightExpr, visitor);
            return visitor.Binary(b, left, right);
        }

        private static T MemberAccess<T>(PosInfoExpr.MemberAccess m, IExpressionReduceAST<T> visitor)
        {
            var expr = Reduce(m.expr, visitor);
            return visitor.MemberAccess(m, expr);
        }

        /// <summary>
        /// The reference expression is reduced before the arguments, and ToList forces every
        /// argument to be reduced here, in order, rather than lazily inside the visitor.
        /// </summary>
        private static T Invocation<T>(PosInfoExpr.Invocation i, IExpressionReduceAST<T> visitor) =>
            visitor.Invocation(i, Reduce(i.expr, visitor), i.parameters.Select(p => Reduce(p, visitor)).ToList());

        private static T Indexer<T>(PosInfoExpr.Indexer i, IExpressionReduceAST<T> visitor) =>
            visitor.Indexer(i, Reduce(i.expr, visitor), i.parameters.Select(p => Reduce(p, visitor)).ToList());

        /// <summary>
        /// There is no recursion here, so a visitor that needs the body's result must call Reduce
        /// on the body itself.
        /// </summary>
        private static T Lambda<T>(PosInfoExpr.Lambda l, IExpressionReduceAST<T> visitor) =>
            visitor.Lambda(l, l.parameters, l.expr);


        private static T IfThenElse<T>(PosInfoExpr.IfThenElse ifElse, IExpressionReduceAST<T> visitor)
        {
            // Both branches are always reduced, whatever the condition, in the order condition,
            // true branch, false branch.
            var condition = Reduce(ifElse.condExpr, visitor);
            var trueExpr = Reduce(ifElse.trueExpr, visitor);
            var falseExpr = Reduce(ifElse.falseExpr, visitor);
            return visitor.IfThenElse(ifElse, condition, trueExpr, falseExpr);
        }

        private static T ObjectInitializer<T>(PosInfoExpr.ObjectInitializer objectInitializer, IExpressionReduceAST<T> visitor)
        {
            // Each assignment keeps its property name and has its value reduced, in the
            // initializer's own order.
            var assignments =
                objectInitializer.assignments.Select(a => (a.Item1, Reduce(a.Item2, visitor))).ToList();
            return visitor.ObjectInitializer(objectInitializer, assignments);
        }
    }
}
