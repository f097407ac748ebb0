using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.List
{
    public static class ReadOnlyListExtensions
    {
        /// <summary>
        /// A reversed copy, kept as a list.
        /// </summary>
        public static IReadOnlyList<T> Reverse<T>(this IReadOnlyList<T> src) => Enumerable.Reverse(src).ToList();

        /// <summary>
        /// The items of src from index start on.
        /// </summary>
        public static IReadOnlyList<T> Slice<T>(this IReadOnlyList<T> src, int start) => src.Skip(start).ToList();
    }
}
