/*
 * ToMaybe relies on Maybe's explicit conversion from a value. RemoveNoValues drops the empty
 * maybes and unwraps the rest.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Functional
{
    /// <summary>
    /// Extensions methods for Maybe type
    /// </summary>
    public static class MaybeExtensions
    {
        public static Maybe<T> ToMaybe<T> (this T value) where T : class => (Maybe<T>)value;
        public static IEnumerable<T> RemoveNoValues<T> (this IEnumerable<Maybe<T>> maybes) where T : class 
            => maybes.Where(m => m.HasValue).Select(m => m.Value);
    }
}
