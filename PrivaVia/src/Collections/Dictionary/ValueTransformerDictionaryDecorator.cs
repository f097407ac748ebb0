/*
 * Wraps a read-only dictionary and converts each value through a function at the moment it is
 * read, leaving keys and count unchanged. Nothing is cached, so the transformer runs again on
 * every indexer call, TryGetValue hit, pass over Values, and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.Dictionary
{
  public class ValueTransformerDictionaryDecorator<K, Vin, Vout> : IReadOnlyDictionary<K, Vout>
  {
    readonly IReadOnlyDictionary<K, Vin> Decoratee;
    readonly Func<K, Vin, Vout> ValueTransformer;

    public ValueTransformerDictionaryDecorator(IReadOnlyDictionary<K, Vin> decoratee, Func<K, Vin, Vout> valueTransformer)
    {
      Decoratee = decoratee;
      ValueTransformer = valueTransformer;
    }

    /// <summary>
    /// Adapts a transformer that takes only the value to the key-and-value form by ignoring the
    /// key.
    /// </summary>
    public ValueTransformerDictionaryDecorator(IReadOnlyDictionary<K, Vin> decoratee, Func<Vin, Vout> valueTransformer)
      : this(decoratee, (k, v) => valueTransformer(v))
    { }

    public Vout this[K key] => ValueTransformer(key, Decoratee[key]);

    public IEnumerable<K> Keys => Decoratee.Keys;

    public IEnumerable<Vout> Values => Decoratee.Select(kvp => ValueTransformer(kvp.Key, kvp.Value));

    public int Count => Decoratee.Count;

    public bool ContainsKey(K key) => Decoratee.ContainsKey(key);

    /// <summary>
    /// The transformer is called only on a hit; a miss returns default(Vout) without calling it.
    /// </summary>
    public bool TryGetValue(K key, out Vout value)
    {
      if (Decoratee.TryGetValue(key, out Vin decorateeValue))
      {
        value = ValueTransformer(key, decorateeValue);
        return true;
      }
      else
      {
        value = default(Vout);
        return false;
      }
    }

    /// <summary>
    /// The select is lazy, so values are transformed only as the enumerator advances, and they
    /// reflect the decoratee's contents at that point.
    /// </summary>
    public IEnumerator<KeyValuePair<K, Vout>> GetEnumerator() => Decoratee.Select(kvp => kvp.WithValue(ValueTransformer)).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
