using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Typed helpers over System.Enum for one enum type.
    /// </summary>
    public static class Enum<T> where T : struct, Enum
    {
        public static T[] GetValues() => (T[])Enum.GetValues(typeof(T));

        /// <summary>
        /// Null for a null, empty or unknown name; the case of the name is ignored.
        /// </summary>
        public static T? ParseNullable(string name) => Enum.TryParse(name, true, out T value) && Enum.IsDefined(typeof(T), value) ? value : (T?)null;
    }
}
