using System;
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Functional;

namespace PrivaVia.F2.UIRules.Utility
{
	public static class ExpressionComparison
	{
		/// <summary>
		/// Returns an IEqualityComparer for expression strings which recognizes that certain expressions are equivalent.
		/// For example, "2+2" is considered equal to "4" and "a ? b : c" is considered equal to "!a ? c : b".
		/// 
		/// The stages of the normalizing comparison function are as follows:
		/// - Parse and convert using settings argument. Normalizing operations will be performed as defined in ExpressionConverterSettings.
		/// - Calculate a hash of the normalized expression string and use it as the IEqualityComparer's GetHashCode(obj) method.
		/// - Structurally compare the two expressions to finalize the comparison. 
		/// </summary>
		/// <typeparam name="T">Any type which can be converted to an expression string using exprSelector.</typeparam>
		/// <param name="exprSelector">A function which can conver T to an expression string.</param>
		/// <param name="settings">The expression parsing settings (e.g., identifier default and operator registry).</param>
		/// <returns>An equality comparer for T.</returns>
		public static IEqualityComparer<T> NormalizedExpressionComparer<T>(
			Func<T, string> exprSelector,
			ExpressionConverterSettings settings)
		{
			// Each value is parsed with the given settings, so normalization such as constant
			// folding happens before hashing or comparing.
			Func<T, Expr> parser = v => ExpressionParser.ParseAndConvert(exprSelector(v), settings, null, null, null, null);

			// Memoizing means a value used in both hashing and equality, or compared many times,
			// is parsed only once.
			Func<T, Expr> cachedParser = new MemoizedFunction<T, Expr>(parser).Apply;
			// Hashing the normalized expression lets equivalent texts such as "2+2" and "4" land
			// in the same bucket; the structural comparison below then settles equality.
			Func<T, int> hash = v => ExpressionHasher.HashExpr(cachedParser(v)).GetHashCode();

			return new DelegateEqualityComparer<T>(comparer: (t1, t2) =>
			{
				return StructuralExpressionComparison.ExprEqual(cachedParser(t1), cachedParser(t2));
			}, hashCodeFunc: hash);
		}
	}
}
