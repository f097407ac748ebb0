using System;

namespace PrivaVia.Comparison
{
    public static class EqualityExtensions
    {
        /// <summary>
        /// Two nulls are equal. Equals is only called when both sides are non-null.
        /// </summary>
        public static bool EqualsWithNullChecks<T>(this T left, T right) where T : class, IEquatable<T>
            => left == null
            ? right == null
            : right != null && left.Equals(right);
    }
}
