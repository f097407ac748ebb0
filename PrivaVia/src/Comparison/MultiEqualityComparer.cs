/*
 * Treats two items as equal only when every comparer in the collection agrees, stopping at the
 * first disagreement; an empty collection makes all items equal. The hash starts at 10007 and
 * folds in each comparer's hash in enumeration order, so that order must stay stable.
 */
using System.Collections.Generic;

namespace PrivaVia.Comparison
{
    public class MultiEqualityComparer<T> : EqualityComparer<T>
    {
        private readonly IReadOnlyCollection<IEqualityComparer<T>> Comparers;

        public MultiEqualityComparer(IReadOnlyCollection<IEqualityComparer<T>> comparers)
        {
            this.Comparers = comparers;
        }
        public override bool Equals(T x, T y)
        {
            foreach (var comparer in this.Comparers)
            {
                if (!comparer.Equals(x, y))
                    return false;
            }
            return true;
        }

        public override int GetHashCode(T obj)
        {
            var hash = 10007;
            foreach(var comparer in this.Comparers)
            {
                hash = hash.HashWith(comparer.GetHashCode(obj));
            }
            return hash;
        }
    }
}
