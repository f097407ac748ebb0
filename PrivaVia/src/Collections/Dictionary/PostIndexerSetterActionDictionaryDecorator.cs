/*
 * Wraps a dictionary so that each write through the indexer runs a callback with the key and value
 * after the value is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.Collections.Dictionary
{
  public class PostIndexerSetterActionDictionaryDecorator<TKey, TValue> : DictionaryDecorator<TKey, TValue>
  {
    readonly Action<TKey, TValue> PostSetterAction;

    public override TValue this[TKey key]
    {
      set
      {
        base[key] = value;
        // The action runs only if the base store did not throw, and it receives the same key and
        // value that were stored.
        PostSetterAction(key, value);
      }
    }

    public PostIndexerSetterActionDictionaryDecorator(IDictionary<TKey, TValue> internalDictionary, Action<TKey, TValue> postSetterAction) : base(internalDictionary)
    {
      PostSetterAction = postSetterAction;
    }
  }
}
