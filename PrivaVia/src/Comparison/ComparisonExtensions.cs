/*
 * Compares nullable structs so that null sorts before every value and two nulls are equal;
 * otherwise the wrapped values' CompareTo decides.
 */
using System;

namespace PrivaVia.Comparison
{
    public static class ComparisonExtensions
    {
        public static int CompareTo<T>(this T? left, T? right) where T : struct, IComparable<T>
        {
            if (!left.HasValue)
            {
                if (!right.HasValue)
                    return 0;
                return -1;
            }
            if (!right.HasValue)
                return 1;
            return left.Value.CompareTo(right.Value);
        }
    }
}
