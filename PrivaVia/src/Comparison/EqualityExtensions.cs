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

        /// <summary>
        /// For Equals(object) overrides: true when other is a T that equals self.
        /// </summary>
        public static bool CastEquals<T, TOther>(this T self, TOther other) where T : IEquatable<T>
            => other is T t && self.Equals(t);
    }
}
