/*
 * Presents a dictionary of TValueB values as a read-only dictionary of the base type TValueR,
 * using the TValueB : TValueR constraint to widen each value as it is read. Lookups, count, keys
 * and enumeration all go to the wrapped dictionary, which is not copied, so later changes to it
 * show through. Every mutating member calls RaiseReadOnly, which always throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.Dictionary
{
  public class ReadOnlyDictionary<TKey, TValueB, TValueR> : IDictionary<TKey, TValueR> where TValueB : TValueR
  {
    IDictionary<TKey, TValueB> wrappedDictionary;

    public ReadOnlyDictionary(IDictionary<TKey, TValueB> dictionary)
    {
      wrappedDictionary = dictionary;
    }

    /// <summary>
    /// Declared to return bool only so the bool-returning Remove overloads can return its call; it
    /// never actually returns.
    /// </summary>
    bool RaiseReadOnly()
    {
      throw new NotSupportedException("The dictionary is read-only");
    }

    #region Mutating members not supported

    public TValueR this[TKey key] { get { return wrappedDictionary[key]; } set { RaiseReadOnly(); } }

		public int Count { get { return wrappedDictionary.Count; } }

		public bool IsReadOnly { get { return true; } }

    public ICollection<TKey> Keys { get { return wrappedDictionary.Keys; } }

    // This is not entirely correct as the added TValueB elements can
    // no longer be added in the collection. A more correct implementation
    // would be to make a wrapper class for this collection that prevents
    // the Add and Remove operations. However, since this is not typically
    // used (especially over an Over/Under/Redef hierarchy), it is not
    // a significant issue...
    public ICollection<TValueR> Values { get { return new ReadOnlyCollectionEx<TValueB, TValueR>(wrappedDictionary.Values); } }

    public void Add(KeyValuePair<TKey, TValueR> item) { RaiseReadOnly(); }

    public void Add(TKey key, TValueR value) { RaiseReadOnly(); }

    public void Clear() { RaiseReadOnly(); }

		public bool Contains(KeyValuePair<TKey, TValueR> item)
		{
			// A TValueR value that is not a TValueB cannot be in the wrapped dictionary, so it is
			// rejected before the downcast, which would otherwise throw.
			if (!((object)item.Value is TValueB))
				return false;
			return wrappedDictionary.Contains(new KeyValuePair<TKey, TValueB>(item.Key, (TValueB)(object)item.Value));
		}

		public bool ContainsKey(TKey key) { return wrappedDictionary.ContainsKey(key); }

    public void CopyTo(KeyValuePair<TKey, TValueR>[] array, int arrayIndex)
    {
      if(array == null)
        throw new ArgumentNullException("array");
      if(arrayIndex < 0)
        throw new ArgumentOutOfRangeException("arrayIndex");
      // Checks for room before copying: 3 entries starting at index 2 need an array length of at
      // least 5.
      if(arrayIndex + Count > array.Length)
        throw new ArgumentException("Insufficient space in array", "array");

      int j = arrayIndex;
      // Each value is widened from TValueB to TValueR as it is copied.
      foreach(KeyValuePair<TKey, TValueB> kv in wrappedDictionary)
      {
        array[j] = new KeyValuePair<TKey, TValueR>(kv.Key, kv.Value);
        ++j;
      }
    }

    IEnumerable<KeyValuePair<TKey, TValueR>> GetEnumerableImpl()
    {
      foreach(KeyValuePair<TKey, TValueB> kv in wrappedDictionary)
        yield return new KeyValuePair<TKey, TValueR>(kv.Key, kv.Value);
    }

    public IEnumerator<KeyValuePair<TKey, TValueR>> GetEnumerator()
    {
      return GetEnumerableImpl().GetEnumerator();
    }

    public bool Remove(KeyValuePair<TKey, TValueR> item) { return RaiseReadOnly(); }

    public bool Remove(TKey key) { return RaiseReadOnly(); }

    #endregion Mutating members not supported

		/// <summary>
		/// On a miss, the out value is default(TValueB) cast to TValueR, and false is returned.
		/// </summary>
		public bool TryGetValue(TKey key, out TValueR value)
		{
			TValueB temp;
			bool ret = wrappedDictionary.TryGetValue(key, out temp);
			value = (TValueR)(object)temp;
			return ret;
		}

		IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerableImpl().GetEnumerator();
    }
  }
}
