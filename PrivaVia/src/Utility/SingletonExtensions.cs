/*
 * Returns the alternative when a value equals its type's default, such as null, 0 or false;
 * otherwise returns the value itself.
 */
using System.Collections.Generic;

namespace PrivaVia.Utility
{
    public static class SingletonExtensions
    {
        public static T OrElseIfDefaultValue<T>(this T value, T alternative)
            => EqualityComparer<T>.Default.Equals(value, default(T)) ? alternative : value;
    }
}
