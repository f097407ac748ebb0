/*
 * Builds Expression<Func<T,bool>> predicates by combining existing ones, so a filter can be
 * assembled piece by piece and still be handed on as an expression tree. True and False serve as
 * seeds, Not negates, And and Or join two predicates, and the list-map helpers fold a mapped list
 * with Or or And.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PrivaVia.Linq
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>() { return f => true; }
        public static Expression<Func<T, bool>> False<T>() { return f => false; }

        public static Expression<Func<T, bool>> Not<T>(this Expression<Func<T, bool>> expr)
        {
            if (expr == null) return expr;
            return Expression.Lambda<Func<T, bool>>(Expression.Not(expr.Body), expr.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                             Expression<Func<T, bool>> expr2)
        {
            // A null side is treated as absent and the other side is returned unchanged.
            if (expr1 == null) return expr2;
            if (expr2 == null) return expr1;

            // The second predicate is invoked with the first one's parameters, so both bodies test
            // the same argument under one lambda.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
            (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                            Expression<Func<T, bool>> expr2)
        {
            if (expr1 == null) return expr2;
            if (expr2 == null) return expr1;

            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
            (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public delegate Expression<Func<T, bool>> ListExprBuilder<T,T2>(T2 i);

        /// <summary>
        /// An empty list gives null; one item gives the mapper's result unchanged; [a,b,c] gives (a
        /// OR b) OR c. A null mapper result is skipped, since Or returns the other side.
        /// </summary>
        public static Expression<Func<T, bool>> OrListMap<T, ValueItemType>(IEnumerable<ValueItemType> list, ListExprBuilder<T, ValueItemType> mapper)
        {
            Expression<Func<T, bool>> rtn = null;
            foreach (var item in list)
            {
                var exprBuilderResult = mapper(item);
                if (rtn == null) rtn = exprBuilderResult;
                else rtn = rtn.Or(exprBuilderResult);
            }
            return rtn;
        }

        /// <summary>
        /// Same folding as OrListMap, joined with AndAlso instead.
        /// </summary>
        public static Expression<Func<T, bool>> AndListMap<T, ValueItemType>(IEnumerable<ValueItemType> list, ListExprBuilder<T, ValueItemType> mapper)
        {
            Expression<Func<T, bool>> rtn = null;
            foreach (var item in list)
            {
                var exprBuilderResult = mapper(item);
                if (rtn == null) rtn = exprBuilderResult;
                else rtn = rtn.And(exprBuilderResult);
            }
            return rtn;
        }
    }
}
