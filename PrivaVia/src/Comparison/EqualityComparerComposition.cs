/*
 * Treats two items as equal only when both comparers agree, and skips the second once the first
 * says no. The hash folds both comparers' hashes onto the seed 10007 with HashWith, so it matches
 * equality as long as each comparer's hash matches its own equality.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Comparison
{
    public class EqualityComparerComposition<T> : IEqualityComparer<T>
    {
        private readonly IEqualityComparer<T> Comparer1;
        private readonly IEqualityComparer<T> Comparer2;
        
        public EqualityComparerComposition(IEqualityComparer<T> comparer1, IEqualityComparer<T> comparer2)
        {
            Comparer1 = comparer1;
            Comparer2 = comparer2;
        }
        

        public bool Equals(T x, T y) 
            => this.Comparer1.Equals(x, y) && this.Comparer2.Equals(x, y);

        public int GetHashCode(T obj) 
            => 10007.HashWith(this.Comparer1.GetHashCode(obj))
                .HashWith(this.Comparer2.GetHashCode(obj));

    }
}
