/*
 * Walks an Expr tree top-down for visitors that take an input value as well as producing a result.
 * Reduce picks the node type and gives the visitor the node, the input and, for each child, a
 * closure that reduces that child with whatever input the visitor supplies. The visitor therefore
 * decides which children to visit, in what order, how often and with what input, as
 * DotDependencyCalculator does when it passes member names down. Lambda nodes instead give the
 * visitor their parameters and body as raw expressions. Nothing is cached: each closure call walks
 * its subtree again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.UIRules.Utility
{
	public static class ExpressionIteratorTDBU
	{
		/// <summary>
		/// Reduce takes the expression and visitor function,
		/// and based on the expression type, calls the appropriate method and recursively reduces subexpressions (if any).
		/// </summary>
		public static To Reduce<Ti, To>(this Expr expr, IExpressionReduce<Ti, To> visitor, Ti input)
		{
			// CuttingEdge.Conditions throws ArgumentNullException for a null visitor before any
			// dispatch.
			Condition.Requires(visitor, "visitor").IsNotNull();

			// Node types not matched in this chain, for example Expr.UnboundLambda, and a null
			// expr fall through to the InvalidOperationException at the end.
			if (expr is Expr.Constant c)
				return Constant(c, input, visitor);
			else if (expr is Expr.Identifier id)
				return Identifier(id, input, visitor);
			else if (expr is Expr.ConvertTo convert)
				return ConvertTo(convert, input, visitor);
			else if (expr is Expr.Unary u)
				return Unary(u, input, visitor);
			else if (expr is Expr.Binary b)
				return Binary(b, input, visitor);
			else if (expr is Expr.MemberAccess m)
				return MemberAccess(m, input, visitor);
			else if (expr is Expr.Invocation i)
				return Invocation(i, input, visitor);
			else if (expr is Expr.Indexer idx)
				return Indexer(idx, input, visitor);
			else if (expr is Expr.Lambda l)
				return Lambda(l, input, visitor);
			else if (expr is Expr.IfThenElse ifThenElse)
				return IfThenElse(ifThenElse, input, visitor);
			else if (expr is Expr.ObjectInitializer objectInitializer)
				return ObjectInitializer(objectInitializer, input, visitor);
			else
				throw new System.InvalidOperationException("Unhandled type of expression: " + expr);
		}

		static To Constant<Ti, To>(Expr.Constant c, Ti input, IExpressionReduce<Ti, To> visitor) =>
			visitor.Constant(c, input);

		static To Identifier<Ti, To>(Expr.Identifier id, Ti input, IExpressionReduce<Ti, To> visitor) =>
			visitor.Identifier(id, input);

		static To ConvertTo<Ti, To>(Expr.ConvertTo c, Ti input, IExpressionReduce<Ti, To> visitor) 
		{
			// Building the closure does no work; the operand is reduced only when the visitor
			// calls paramop, once per call.
			Func<Ti, To> paramop = i => Reduce(c.Item1, visitor, i);

			return visitor.ConvertTo(c, input, paramop);
		}

		static To Unary<Ti, To>(Expr.Unary u, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			Func<Ti, To> paramop = i => Reduce(u.Item2, visitor, i);

			return visitor.Unary(u, input, paramop);
		}

		static To Binary<Ti, To>(Expr.Binary b, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			// Item1 and Item3 are offered as the left and right children; Item2 is not passed as a
			// child.
			Func<Ti, To> leftop = i => Reduce(b.Item1, visitor, i);
			Func<Ti, To> rightop = i => Reduce(b.Item3, visitor, i);

			return visitor.Binary(b, input, leftop, rightop);
		}

		static To MemberAccess<Ti, To>(Expr.MemberAccess m, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			Func<Ti, To> paramop = i => Reduce(m.Item1, visitor, i);

			return visitor.MemberAccess(m, input, paramop);
		}

		static To Invocation<Ti, To>(Expr.Invocation i, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			Func<Ti, To> reference = inp => Reduce(i.Item1, visitor, inp);
			// ToList fixes one closure per argument, in argument order, and each closure still
			// defers its reduction until it is invoked.
			List<Func<Ti, To>> parameters = i.Item2.Select<Expr, Func<Ti, To>>(p => inp => Reduce(p, visitor, inp)).ToList();

			return visitor.Invocation(i, input, reference, parameters);
		}

		static To Indexer<Ti, To>(Expr.Indexer i, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			Func<Ti, To> reference = inp => Reduce(i.Item1, visitor, inp);
			List<Func<Ti, To>> parameters = i.Item2.Select<Expr, Func<Ti, To>>(p => inp => Reduce(p, visitor, inp)).ToList();

			return visitor.Indexer(i, input, reference, parameters);
		}

		static To Lambda<Ti, To>(Expr.Lambda l, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			// No closure is built here: the visitor receives the lambda's Item1 parameters and
			// Item2 body and must reduce the body itself if it needs to.
			return visitor.Lambda(l, input, l.Item1, l.Item2);
		}

		static To IfThenElse<Ti, To>(Expr.IfThenElse ifThenElse, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			// The condition and both branches are offered as closures, so a visitor can evaluate
			// only the branch it needs; DotDependencyCalculator calls all three.
			Func<Ti, To> condop = i => Reduce(ifThenElse.Condition, visitor, i);
			Func<Ti, To> truExpr = i => Reduce(ifThenElse.TrueExpr, visitor, i);
			Func<Ti, To> flsExpr = i => Reduce(ifThenElse.FalseExpr, visitor, i);

			return visitor.IfThenElse(ifThenElse, input, condop, truExpr, flsExpr);
		}

		static To ObjectInitializer<Ti, To>(Expr.ObjectInitializer objectInitializer, Ti input, IExpressionReduce<Ti, To> visitor)
		{
			// Each (name, expression) assignment becomes (name, closure), keeping the names and
			// their order.
			List<(string, Func<Ti, To>)> funcAssignments = objectInitializer.Assignments.Select<(string, Expr), (string, Func<Ti, To>)>(a => (a.Item1, i => Reduce(a.Item2, visitor, i))).ToList();

			return visitor.ObjectInitializer(objectInitializer, input, funcAssignments);
		}
	}
}
