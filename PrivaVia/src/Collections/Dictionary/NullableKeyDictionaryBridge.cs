using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.Dictionary
{
  /// <summary>
  /// Read-only view that exposes a dictionary keyed by NullableKey&lt;K&gt; as one keyed by plain
  /// K, so a null K can be looked up and enumerated.
  /// </summary>
  public class NullableKeyDictionaryBridge<K, V> : IReadOnlyDictionary<K, V>
  {
    public IReadOnlyDictionary<NullableKey<K>, V> NullableKeyDict { get; }

    // Delegated implementation of standard read-only dictionary
    public IEnumerable<K> Keys => NullableKeyDict.Keys.Select(nk => nk.KeyValue);
    public IEnumerable<V> Values => NullableKeyDict.Values;
    public int Count => NullableKeyDict.Count;

    public V this[K key] => NullableKeyDict[key]; // implicit cast to NullableKey<K>!

    public NullableKeyDictionaryBridge(IReadOnlyDictionary<NullableKey<K>, V> nullableKeyDict) => NullableKeyDict = nullableKeyDict;

    // Delegated implementation of standard read-only dictionary
    public bool ContainsKey(K key) => NullableKeyDict.ContainsKey(key); // implicit cast to NullableKey<K>!
    public bool TryGetValue(K key, out V value) => NullableKeyDict.TryGetValue(key, out value); // implicit cast to NullableKey<K>!
    /// <summary>
    /// Keys and entries are converted back to K on every enumeration; nothing is cached, so each
    /// pass re-projects the underlying dictionary.
    /// </summary>
    public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => NullableKeyDict.Select(kvp => new KeyValuePair<K, V>((K)kvp.Key, kvp.Value)).GetEnumerator(); // Cast back from NullableKey<K> to K

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
