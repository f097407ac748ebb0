/*
 * Collects the member-access paths an expression reads, as a tree of Scope dictionaries, for a
 * top-down walk in which each child is reduced through a callback that takes the scope to pass
 * down. MemberAccess wraps the accessed member name around the incoming scope and passes it to its
 * target expression, and Identifier places that chain under the root name, so `a.b.c` yields {a:
 * {b: LocalIdentifiers {c}}}. Every other node kind reduces its children with a null scope and
 * merges their results with Union. Lambda nodes are not supported and throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.F2.UIRules.Utility
{
	/// <summary>
	/// Visitor class which calculates all property access paths which terminate in a property access.
	/// </summary>
	public class DotDependencyCalculator : IExpressionReduce<DotDependencyCalculator.Scope, DotDependencyCalculator.Scope>
	{
		public Scope Constant(Expr.Constant c, Scope input)
		{
			// The incoming scope is dropped and an empty Scope is returned, so no path is recorded
			// through a constant.
			return new Scope();
		}

		public Scope Identifier(Expr.Identifier id, Scope input)
		{
			// With a null input the bare name is a complete path and goes into LocalIdentifiers;
			// otherwise the name becomes the root key over the pending member chain.
			return new Scope(id.Item, input);
		}

		public Scope Unary(Expr.Unary u, Scope input, Func<Scope, Scope> operand)
		{
			return operand(null);
		}

		public Scope ConvertTo(Expr.ConvertTo c, Scope input, Func<Scope, Scope> operand)
		{
			return operand(null);
		}

		public Scope Binary(Expr.Binary b, Scope input, Func<Scope, Scope> left, Func<Scope, Scope> right)
		{
			var ls = left(null);
			var rs = right(null);
			// Operands are reduced with null, so a chain handed down from an enclosing access
			// stops here. Example: `a.b + c` gives left {a: {LocalIdentifiers b}} and right
			// {LocalIdentifiers c}, merged into one Scope holding both.
			return Union(ls, rs);
		}

		public Scope MemberAccess(Expr.MemberAccess m, Scope input, Func<Scope, Scope> expr)
		{
			// m.Item2 is the accessed member; it is nested above whatever chain an enclosing
			// access passed in, and the result is sent down into the target expression m.Item1.
			var scope = new Scope(m.Item2, input);
			return expr(scope);
		}

		public Scope Invocation(Expr.Invocation i, Scope input, Func<Scope, Scope> reference, IReadOnlyList<Func<Scope, Scope>> parameters)
		{
			// The callee and each argument are reduced independently and folded into one Scope;
			// with no arguments the callee's scope is returned unchanged.
			var referenceDeps = reference(null);

			foreach (var p in parameters)
			{
				var param = p(null);
				referenceDeps = Union(referenceDeps, param);
			}

			return referenceDeps;
		}

		public Scope Indexer(Expr.Indexer i, Scope input, Func<Scope, Scope> reference, IReadOnlyList<Func<Scope, Scope>> parameters)
		{
			var referenceDeps = reference(null);

			foreach (var p in parameters)
			{
				var param = p(null);
				referenceDeps = Union(referenceDeps, param);
			}

			return referenceDeps;
		}

		public Scope Lambda(Expr.Lambda l, Scope input, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
		{
			throw new NotImplementedException("Lambda not implemented for DotDependencyCalculator");
		}

		public Scope IfThenElse(Expr.IfThenElse ifElse, Scope input, Func<Scope, Scope> condition, Func<Scope, Scope> trueExpr, Func<Scope, Scope> falseExpr)
		{
			var condDep = condition(null);
			var trueDep = trueExpr(null);
			var falseDep = falseExpr(null);

			return Union(condDep, Union(trueDep, falseDep));
		}

		public Scope ObjectInitializer(Expr.ObjectInitializer objectInitializer, Scope input, IReadOnlyList<(string, Func<Scope, Scope>)> assignments)
		{
			var deps = assignments.Select(t => t.Item2(null));

			// Folding starts from an empty Scope, so an initializer with no assignments yields an
			// empty result.
			return deps.Aggregate(new Scope(), Union);
		}

		private Scope Union(Scope left, Scope right)
		{
			// Merges recursively: left's entries are copied, right's local names are added, and a
			// key present on both sides has its two sub-scopes merged rather than one overwriting
			// the other.
			var unioned = new Scope(left);
			unioned.LocalIdentifiers.UnionWith(right.LocalIdentifiers);
			foreach (var kv in right)
			{
				if (unioned.ContainsKey(kv.Key))
				{
					var key = kv.Key;
					unioned[key] = Union(unioned[key], kv.Value);
				}
				else
				{
					unioned.Add(kv.Key, kv.Value);
				}
			}
			return unioned;
		}

		/// <summary>
		/// A node in the path tree: each key is a name under which further members are accessed,
		/// and LocalIdentifiers holds names that end a path at this level.
		/// </summary>
		public class Scope : Dictionary<string, Scope>
		{
			public HashSet<string> LocalIdentifiers { get; set; }

			public Scope() : base()
			{
				LocalIdentifiers = new HashSet<string>();
			}
			public Scope(string id, Scope value) : this()
			{
				if (value == null)
				{
					LocalIdentifiers.Add(id);
				}
				else
				{
					Add(id, value);
				}
			}

			public Scope(Scope ds) : base(ds)
			{
				LocalIdentifiers = ds.LocalIdentifiers;
			}
			public bool ContainsScope(string id)
			{
				return ContainsKey(id);
			}
		}
	}
}
