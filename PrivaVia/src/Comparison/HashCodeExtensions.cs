namespace PrivaVia.Comparison
{
    public static class HashCodeExtensions
    {
        /// <summary>
        /// Combines a running hash with the hash of value (0 for null), order-sensitively, e.g.
        /// 10007.HashWith(a).HashWith(b).
        /// </summary>
        public static int HashWith<T>(this int hash, T value) => unchecked(hash * 31 + (value?.GetHashCode() ?? 0));
    }
}
