/*
 * Copy-style helpers for KeyValuePair, plus conversions to a value tuple and to System.Tuple. Each
 * With helper returns a new pair whose key or value is replaced, either by a given value or by a
 * function of the old key and value, and the source pair is left untouched.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Collections.Dictionary
{
    public static class KeyValuePairExtensions
    {
        public static KeyValuePair<UKey, TValue> WithKey<TKey, UKey, TValue>(this KeyValuePair<TKey, TValue> kv, UKey key) => new KeyValuePair<UKey,TValue>(key, kv.Value);

        public static KeyValuePair<UKey, TValue> WithKey<TKey, UKey, TValue>(this KeyValuePair<TKey, TValue> kv, Func<TKey,UKey> keyTransformer) => new KeyValuePair<UKey, TValue>(keyTransformer.Invoke(kv.Key), kv.Value);

        /// <summary>
        /// The transformer receives both the key and the value, and the value is carried over
        /// unchanged.
        /// </summary>
        public static KeyValuePair<UKey, TValue> WithKey<TKey, UKey, TValue>(this KeyValuePair<TKey, TValue> kv, Func<TKey,TValue,UKey> keyTransformer) => new KeyValuePair<UKey, TValue>(keyTransformer.Invoke(kv.Key, kv.Value), kv.Value);

        public static KeyValuePair<TKey, UValue> WithValue<TKey, TValue, UValue>(this KeyValuePair<TKey, TValue> kv, UValue value) => new KeyValuePair<TKey, UValue>(kv.Key, value);

        public static KeyValuePair<TKey, UValue> WithValue<TKey, TValue, UValue>(this KeyValuePair<TKey, TValue> kv, Func<TValue,UValue> valueTransformer) => new KeyValuePair<TKey,UValue>(kv.Key, valueTransformer.Invoke(kv.Value));

        /// <summary>
        /// The new value can depend on the key as well; the key itself is kept as is.
        /// </summary>
        public static KeyValuePair<TKey, UValue> WithValue<TKey, TValue, UValue>(this KeyValuePair<TKey, TValue> kv, Func<TKey,TValue,UValue> valueTransformer) => new KeyValuePair<TKey, UValue>(kv.Key, valueTransformer.Invoke(kv.Key, kv.Value));

        /// <summary>
        /// A value tuple is a struct, whereas AsRefTuple below allocates a Tuple object.
        /// </summary>
        public static (K, V) AsValueTuple<K, V>(this KeyValuePair<K,V> kvp) => (kvp.Key, kvp.Value);

        public static Tuple<K, V> AsRefTuple<K, V>(this KeyValuePair<K,V> kvp) => Tuple.Create(kvp.Key, kvp.Value);

    }
}
