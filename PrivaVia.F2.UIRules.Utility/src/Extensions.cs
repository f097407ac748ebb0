/*
 * Adds extension methods that run reducers over a converted expression for printing, dependency
 * collection, predicate checks and value evaluation. Each method builds a fresh calculator and
 * passes it either to the tree's own Reduce or to ExpressionIteratorTDBU.Reduce. The dependency
 * methods can take a caller's state object, so results can build up across calls. The constant
 * helpers evaluate with an empty environment and turn EvaluationException into null or false.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
	public static class Extensions
	{
		public static string Print(this Expr expr)
		{
			return expr.Reduce(new ExpressionPrinter());
		}

		public static List<Identifier> CalculateDependencies(this Expr expr, bool excludeMethods, bool includeLambdaParameterIdentifiers = false, DependencyCalculator.State state = null)
		{
			var calc = new DependencyCalculator(excludeMethods, includeLambdaParameterIdentifiers);
			// A caller-supplied state carries over between calls; null starts fresh. The result is
			// copied into a new list.
			return ExpressionIteratorTDBU.Reduce(expr, calc, state ?? new DependencyCalculator.State()).ToList();
		}

		public static List<TypedIdentifier> CalculateDependenciesTyped(this Expr expr, TypedDependencyCalculator.State state = null)
		{
			var calc = new TypedDependencyCalculator();
			return ExpressionIteratorTDBU.Reduce(expr, calc, state ?? new TypedDependencyCalculator.State()).ToList();
		}

		public static DotDependencyCalculator.Scope CalculateDotDependencies(this Expr expr)
		{
			var calc = new DotDependencyCalculator();
			// Reduction starts from a null scope.
			return ExpressionIteratorTDBU.Reduce<DotDependencyCalculator.Scope, DotDependencyCalculator.Scope>(expr, calc, null);
		}

		public static bool EvaluatePredicate(this Expr expr, IEnumerable<IReadOnlyDictionary<string, object>> envStack)
		{
			// A null or empty stack yields false without evaluating anything.
			if (envStack == null || !envStack.Any()) return false;
			// Starts from an empty root scope and pushes each scope in sequence order, keeping the
			// calculator each PushScope returns; [global, local] pushes global, then local.
			var calc = (envStack.Aggregate(new PredicateCalculator(new Dictionary<string, object>()),
				(calc, scope) => calc.PushScope(scope)));
			return expr.ReducePredicate(calc);
		}

		public static bool EvaluatePredicate(this Expr expr, IReadOnlyDictionary<string, object> env,
			IMethodRepository methods, IClassTypeRepository classTypes)
		{
			var calc = new PredicateCalculator(env, methods, classTypes);
			return expr.ReducePredicate(calc);
		}
		
		public static bool? GetConstantValueForPredicate(this Expr expr)
        {
			try
			{
				// Evaluates with an empty environment; only EvaluationException becomes null, and
				// other exceptions propagate.
				return expr.EvaluatePredicate(new Dictionary<string, object>(), new MethodRepository(), new ClassTypeRepository());
			}
			catch (EvaluationException) {
				return null;
			}
		}

		public static bool CanEvaluateToConstBool(this Expr expr, out bool? result)
        {
			result = null;

			try
            {
				result = expr.GetConstantValueForPredicate();
				// True only when a constant was found, which is then left in result.
				if (result.HasValue) return true;
				return false;
			}
			catch (EvaluationException)
            {
				return false;
			}
        }
		
		public static object Evaluate(this Expr expr, IReadOnlyDictionary<string, object> env)
			=> expr.Evaluate(env, StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository());

		public static object Evaluate(this Expr expr, IReadOnlyDictionary<string, object> env,
			IMethodRepository methods, IClassTypeRepository classTypes)
		{
			var calc = new PredicateCalculator(env, methods, classTypes);
			return expr.Reduce(calc);
		}
	}
}
