using System;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.UIRules.Utility
{
	/// <summary>
	/// Reduce takes the expression and visitor function,
	/// and based on the expression type, calls the appropriate method and recursively reduces subexpressions (if any).
	/// </summary>
	public static class ExpressionIterator
	{
		/// <summary>
		/// Reduces the expression using a provided visitor.
		/// </summary>
		/// <typeparam name="T">The result type of the reduction.</typeparam>
		/// <param name="expr">The expression to be reduced. Cannot be null.</param>
		/// <param name="visitor">The visitor used to process the expression. Cannot be null.</param>
		/// <returns>The result of the reduction.</returns>
		/// <exception cref="System.InvalidOperationException">Thrown when the provided expression type is not supported.</exception>
		public static T Reduce<T>(this Expr expr, IExpressionReduce<T> visitor)
		{
			// Only the visitor is checked; a null expr falls through every type test and reaches
			// the throw below, whose message then ends in an empty string.
			Condition.Requires(visitor, "visitor").IsNotNull();

			// The order of tests matters only if one Expr case derives from another; each branch
			// hands the node to a helper that reduces children before calling the visitor.
			if (expr is Expr.Constant c)
				return Constant(c, visitor);
			else if (expr is Expr.Identifier id)
				return Identifier(id, visitor);
			else if (expr is Expr.ConvertTo convert)
				return ConvertTo(convert, visitor);
			else if (expr is Expr.Unary u)
				return Unary(u, visitor);
			else if (expr is Expr.Binary b)
				return Binary(b, visitor);
			else if (expr is Expr.MemberAccess m)
				return MemberAccess(m, visitor);
			else if (expr is Expr.Invocation i)
				return Invocation(i, visitor);
			else if (expr is Expr.Indexer idx)
				return Indexer(idx, visitor);
			else if (expr is Expr.Lambda l)
				return Lambda(l, visitor);
			else if (expr is Expr.UnboundLambda ul)
				return UnboundLambda(ul, visitor);
			else if (expr is Expr.IfThenElse ifThenElse)
				return IfThenElse(ifThenElse, visitor);
			else if (expr is Expr.ObjectInitializer objectInitializer)
				return ObjectInitializer(objectInitializer, visitor);
			else
				throw new System.InvalidOperationException("Unhandled type of expression: " + expr);
		}

		/// <summary>
		/// Evaluates a predicate expression, returning true or false.
		/// </summary>
		/// <param name="expr">The predicate expression to be evaluated.</param>
		/// <param name="visitor">An object implementing the IExpressionReduce interface.</param>
		/// <returns>The result of the predicate, as a boolean.</returns>
		/// <exception cref="EvaluationException">Thrown when the expression could not be reduced to a boolean result.</exception>
		public static bool ReducePredicate(this Expr expr, IExpressionReduce<object> visitor)
		{
			// The visitor must produce a bool or null; any other result type is treated as a
			// failure rather than coerced.
			var result = Reduce(expr, visitor);

			// Result if-statement-checks the predicate result type.
			if (result == null)
			{
				// A null result counts as false, so a rule that reduces to nothing never passes as
				// true.
				return false;
			}
			else if (result is bool @bool)
			{
				return @bool;
			}
			else
			{
				// The expression text is kept in the message so the failing rule can be found.
				throw new EvaluationException(string.Format("Could not reduce expression: '{0}' to a boolean result.", expr.ToString()), (PosInfo)null);
			}
		}
		
		static T Constant<T>(Expr.Constant c, IExpressionReduce<T> visitor) =>
			visitor.Constant(c);

		static T Identifier<T>(Expr.Identifier id, IExpressionReduce<T> visitor) =>
			visitor.Identifier(id);

		static T ConvertTo<T>(Expr.ConvertTo c, IExpressionReduce<T> visitor)
		{
			// Children are reduced first (bottom-up), so the visitor receives the operand's
			// result, never the raw sub-expression.
			var p = Reduce(c.Item1, visitor);
			return visitor.ConvertTo(c, p);
		}

		static T Unary<T>(Expr.Unary u, IExpressionReduce<T> visitor)
		{
			// Item2 is the operand; Item1 is left for the visitor to read from u.
			var p = Reduce(u.Item2, visitor);
			return visitor.Unary(u, p);
		}

		static T Binary<T>(Expr.Binary b, IExpressionReduce<T> visitor)
		{
			// Left is always reduced before right, so side effects in a visitor happen in source
			// order.
			var l = Reduce(b.Item1, visitor);
			var r = Reduce(b.Item3, visitor);
			return visitor.Binary(b, l, r);
		}

		static T MemberAccess<T>(Expr.MemberAccess m, IExpressionReduce<T> visitor)
		{
			var e = Reduce(m.Item1, visitor);
			return visitor.MemberAccess(m, e);
		}

		static T Invocation<T>(Expr.Invocation i, IExpressionReduce<T> visitor)
		{
			var reference = Reduce(i.Item1, visitor);
			// ToList forces every argument to be reduced now, in order, before the visitor runs.
			var parameters = i.Item2.Select(p => Reduce(p, visitor)).ToList();
			return visitor.Invocation(i, reference, parameters);
		}

		static T Indexer<T>(Expr.Indexer i, IExpressionReduce<T> visitor)
		{
			var reference = Reduce(i.Item1, visitor);
			var parameters = i.Item2.Select(p => Reduce(p, visitor)).ToList();
			return visitor.Indexer(i, reference, parameters);
		}

		/// <summary>
		/// Lambda bodies are not reduced here; the visitor gets parameters and body and decides
		/// when, or whether, to evaluate them.
		/// </summary>
		static T Lambda<T>(Expr.Lambda l, IExpressionReduce<T> visitor) => 
			visitor.Lambda(l, l.Item1, l.Item2);

		static T UnboundLambda<T>(Expr.UnboundLambda l, IExpressionReduce<T> visitor) =>
			visitor.UnboundLambda(l, l.Item1, l.Item2);

		static T IfThenElse<T>(Expr.IfThenElse ifThenElse, IExpressionReduce<T> visitor)
		{
			// The condition is always reduced eagerly, whichever mode the visitor asks for.
			var condition = Reduce(ifThenElse.Condition, visitor);

			// In lazy mode each branch is wrapped in a deferred call, so a branch that is never
			// read is never reduced and cannot throw.
			if (visitor.LazyEvaluateBranches)
			{
				// NOTE:
				// not trying to be clever, Lazy evaluation will happen whenever the ExpressionReduce lazy evaluates the BranchResult.
				// It's still a single iteration method, as with other Reduce routines. No need for other quirks in TDBU iteration.

				BranchResult<T> trueExpr = new BranchResult<T>(() => Reduce(ifThenElse.TrueExpr, visitor));
				BranchResult<T> falseExpr = new BranchResult<T>(() => Reduce(ifThenElse.FalseExpr, visitor));

				return visitor.IfThenElse(ifThenElse, condition, trueExpr, falseExpr);
			}
			else
			{
				// In eager mode both branches are reduced even though only one will be chosen, so
				// errors in the unused branch still surface.
				var trueExpr = Reduce(ifThenElse.TrueExpr, visitor);
				var falseExpr = Reduce(ifThenElse.FalseExpr, visitor);

				return visitor.IfThenElse(ifThenElse, condition, new BranchResult<T>(trueExpr), new BranchResult<T>(falseExpr));
			}
		}

		static T ObjectInitializer<T>(Expr.ObjectInitializer objectInitializer, IExpressionReduce<T> visitor)
		{
			// Assignments are reduced in declaration order and paired with their names.
			return visitor.ObjectInitializer(objectInitializer, objectInitializer.Assignments.Select(a => (a.Item1, Reduce(a.Item2, visitor))).ToList());
		}
	}
}
