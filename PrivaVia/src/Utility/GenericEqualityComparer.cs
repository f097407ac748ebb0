/*
 * Adapts a delegate into an IEqualityComparer for reference types: equality comes from the
 * delegate (false when it is null), and hashing uses each object's own GetHashCode. The subclass
 * compares by reference.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Utility;

public class GenericEqualityComparer<T> : IEqualityComparer<T> where T : class
{
    private Func<T, T, bool> EqualsFunc { get; set; }

    public GenericEqualityComparer(Func<T, T, bool> equalsFunc)
    {
        EqualsFunc = equalsFunc;
    }

    public bool Equals(T t1, T t2) => EqualsFunc?.Invoke(t1, t2) ?? false;

    public int GetHashCode(T t) => t.GetHashCode();
}

public class GenericReferenceEqualityComparer<T> : GenericEqualityComparer<T> where T : class
{
    public GenericReferenceEqualityComparer() : base((t1, t2) => t1 == t2)
    { }
}
