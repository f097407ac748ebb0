using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections
{
    /// <summary>
    /// Read-only view of a collection of TBase as a collection of TResult, a type TBase converts
    /// to (e.g. an interface it implements). Changes to the collection show through; changing the
    /// view throws NotSupportedException.
    /// </summary>
    public class ReadOnlyCollectionEx<TBase, TResult> : ICollection<TResult> where TBase : TResult
    {
        private readonly ICollection<TBase> Inner;

        public ReadOnlyCollectionEx(ICollection<TBase> inner)
        {
            Inner = inner;
        }

        public int Count => Inner.Count;

        public bool IsReadOnly => true;

        public bool Contains(TResult item) => Inner.Any(x => Equals(x, item));

        public void CopyTo(TResult[] array, int arrayIndex)
        {
            foreach (TBase x in Inner)
                array[arrayIndex++] = x;
        }

        public IEnumerator<TResult> GetEnumerator() => Inner.Select(x => (TResult)x).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(TResult item) => throw new NotSupportedException("The collection is read-only.");

        public void Clear() => throw new NotSupportedException("The collection is read-only.");

        public bool Remove(TResult item) => throw new NotSupportedException("The collection is read-only.");
    }
}
