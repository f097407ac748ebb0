/*
 * An EqualityComparer whose Equals and GetHashCode forward to the two delegates passed in;
 * hash-based collections only behave correctly when equal items get equal hashes from those
 * delegates.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Comparison
{
    public class DelegateEqualityComparer<T> : EqualityComparer<T>
    {
        private readonly Func<T, T, bool> _comparer;
        private readonly Func<T, int> _hashCodeFunc;

        public DelegateEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hashCodeFunc)
        {            
            _comparer = comparer;
            _hashCodeFunc = hashCodeFunc;
        }

        public override bool Equals(T x, T y) => _comparer(x, y);
        
        public override int GetHashCode(T obj) => _hashCodeFunc(obj);
    }
}
