using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.Collections
{
    /// <summary>
    /// Read-only view of a collection; changes to the collection show through.
    /// </summary>
    public class ReadOnlyCollectionWrapper<T> : IReadOnlyCollection<T>
    {
        private readonly ICollection<T> Inner;

        public ReadOnlyCollectionWrapper(ICollection<T> inner)
        {
            Inner = inner;
        }

        public int Count => Inner.Count;

        public IEnumerator<T> GetEnumerator() => Inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
