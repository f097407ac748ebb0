/*
 * Pairs a key with a sequence of values so they can be used wherever an IGrouping is expected;
 * enumerating the grouping yields those values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.Dictionary
{
  public class SimpleGrouping<K, V> : IGrouping<K, V>
  {
    public K Key { get; }
    public IEnumerable<V> Value { get; }

    public SimpleGrouping(K key, IEnumerable<V> value)
    {
      Key = key;
      // A null sequence becomes an empty one, so enumeration never fails on it.
      Value = value ?? Enumerable.Empty<V>();
    }

    public IEnumerator<V> GetEnumerator() => Value.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
