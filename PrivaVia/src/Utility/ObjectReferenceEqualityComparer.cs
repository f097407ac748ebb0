/*
 * Compares class instances by identity: in generic code, == on a class-constrained T is reference
 * equality even when the type overloads it. Hashing uses RuntimeHelpers.GetHashCode, so the hash
 * stays consistent with identity. Default lazily builds one shared instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrivaVia.Utility
{
    public class ObjectReferenceEqualityComparer<T> : EqualityComparer<T> 
        where T : class
    {
        static IEqualityComparer<T> _defaultComparer;
        static new public IEqualityComparer<T> Default
        {
            get
            {
                return _defaultComparer ?? (_defaultComparer = new ObjectReferenceEqualityComparer<T>());
            }
        }

        public override bool Equals(T x, T y)
        {
            return x == y;
        }

        public override int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }   
}
