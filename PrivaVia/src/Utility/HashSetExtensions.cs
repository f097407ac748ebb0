/*
 * Chainable wrappers over HashSet.UnionWith that return the same set instance, so additions can be
 * written as one expression.
 */
using System.Collections.Generic;

namespace PrivaVia.Utility;

public static class HashSetExtensions
{
    public static HashSet<T> AddFluent<T>(this HashSet<T> values, T toBeAdded) => values.UnionWithFluent(new[] { toBeAdded });
    public static HashSet<T> UnionWithFluent<T>(this HashSet<T> values, IEnumerable<T> toBeAdded)
    {
        values.UnionWith(toBeAdded);
        return values;
    }
}
