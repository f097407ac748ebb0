using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PrivaVia.Collections;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Collections.List;
using PrivaVia.Comparison;
using PrivaVia.Functional;
using PrivaVia.Utility;
using PrivaVia.Parsing;

namespace PrivaVia.Linq
{
    /// <summary>
    /// General purpose static class containing various helpful extension methods for using LINQ with various collections.
    /// </summary>
    public static class LinqExtensions
    {

        /// <summary>
        /// Rotates a sequence's elements by a specified amount.
        /// E.g. { "A", "B", "C", "D", "E" } with rotateBy = 2 is transformed into { "C", "D", "E", "A", "B" }
        /// </summary>
        /// <typeparam name="T">The element type of the sequence.</typeparam>
        /// <param name="source">The sequence of values to rotate.</param>
        /// <param name="rotateBy">The amount to rotate the sequence by.</param>
        /// <returns>A new, rotated, sequence.</returns>
        public static IEnumerable<T> RotateLeftBy<T>(this IEnumerable<T> source, int rotateBy) => source.Skip(rotateBy).Concat(source.Take(rotateBy));

        /// <summary>
        /// Rotates the specified sequence to the left so that the marked item is ramains at position 'n', and the preceding indices are moved to the end of the sequence.
        /// </summary>
        /// <typeparam name="T">The type of the items in the sequence.</typeparam>
        /// <param name="source">The sequence value to rotate.</param>
        /// <param name="markerPredicate">The predicate that identifies the element within the sequence that should be treated as the split position.</param>
        /// <returns>The sequence rotated by the specified attributes.</returns>
        public static IEnumerable<T> RotateLeftPast<T>(this IEnumerable<T> source, Func<T, bool> markerPredicate)
        {

            // The search runs now, at call time, and leaves the enumerator on the matching
            // element, so Current is the marker and shiftAmount is its index. For { A, B, C, D }
            // with a predicate matching C, shiftAmount is 2. With no match, shiftAmount equals the
            // element count and the enumerator is exhausted.
            var (enumerator, shiftAmount) = GetEnumeratorAt(source, markerPredicate);
            // The tail comes from draining the one enumerator, so it holds everything after the
            // marker, and Take(shiftAmount + 1) replays the head up to and including the marker. {
            // A, B, C, D } with marker C gives { D, A, B, C }. With no match the result is the
            // source unchanged, and an empty source gives an empty result. The source is
            // enumerated twice, and the tail can be produced only once because the enumerator is
            // not restarted.
            return enumerator.ToEnumerable().Concat(source.Take(shiftAmount + 1));

        }

        /// <summary>
        /// Curried form of RotateLeftPast, for pipelines that take a sequence-to-sequence function.
        /// The predicate is captured now, and the rotation runs only when the returned function is
        /// applied.
        /// </summary>
        public static Func<IEnumerable<T>, IEnumerable<T>> RotateLeftPast<T>(Func<T, bool> markerPredicate) => sequence => RotateLeftPast(sequence, markerPredicate);

        /// <summary>
        /// Extension method that converts an enumerator into an enumerable that consumes the enumerator.
        /// </summary>
        /// <typeparam name="T">The value type that the enumerator yields.</typeparam>
        /// <param name="enumerator">The enumerator to be converted into an enumerable.</param>
        /// <returns>An enumerable that returns the values produced by the enumerable.</returns>
        public static IEnumerable<T> ToEnumerable<T>(this IEnumerator<T> enumerator)
        {

            // Continues from wherever the enumerator already stands and never calls Reset, so
            // elements consumed before this point are not produced again. A second enumeration of
            // the result yields nothing once the enumerator is drained.
            while (enumerator.MoveNext())
                yield return enumerator.Current;

        }


        /// <summary>
        /// Extension method that gets the enumerator and shift amount for an enumerable at a specified predicate.
        /// </summary>
        /// <typeparam name="T">The value type the source enumerable yields.</typeparam>
        /// <param name="source">The source enumerable that the enumerator is created from.</param>
        /// <param name="markerPredicate">The predicate that determines how far into the source that the enumerator is progressed.</param>
        /// <returns>A tuple containing the enumerator that has been progressed forward to a point where the next element results in the predicate succeeding, and the shift amount that the enumerator currently is at.</returns>
        public static (IEnumerator<T>, int) GetEnumeratorAt<T>(this IEnumerable<T> source, Func<T, bool> markerPredicate)
        {

            var enumerator = source.GetEnumerator();
            // Starts at -1 because the do-while increments before the first MoveNext, which makes
            // shiftAmount 0 when the first element matches.
            var shiftAmount = -1;

            // The counter is incremented once more when MoveNext fails, so an unmatched source of
            // n elements ends with shiftAmount n rather than n - 1. The predicate is never called
            // on an exhausted enumerator.
            do ++shiftAmount; while (enumerator.MoveNext() && !markerPredicate(enumerator.Current));

            // The caller receives the live enumerator and decides how to consume it. This method
            // does not dispose it.
            return (enumerator, shiftAmount);

        }

        /// <summary>
        /// Converts a singular instance into an enumerable containing itself as its only item
        /// </summary>
        /// <typeparam name="T">The type of the singular instance and thus the enumerable.</typeparam>
        /// <param name="item">The instance to convert into an enumerable sequence</param>
        /// <returns>An enumerable containing the instance as its only element.</returns>
        public static IEnumerable<T> AsSingleton<T>(this T item)
        {
            // As an iterator this is deferred, and each enumeration yields the same single item.
            yield return item;

        }




        /// <summary>
        /// Uses the identity function as the selector, so inner sequences are concatenated in order
        /// and each is enumerated lazily as the outer sequence reaches it.
        /// </summary>
        public static IEnumerable<TValue> Flatten<TValue>(this IEnumerable<IEnumerable<TValue>> source) => source.SelectMany(DelegateExtensions.IdFunc);


        /// <summary>
        /// Combines SelectMany with Selectors that need to the previous element. Initial starts with default.
        /// </summary>
        /// <typeparam name="TSource">The type of each item in the source sequence.</typeparam>
        /// <typeparam name="TResult">The type of the projection of each item.</typeparam>
        /// <param name="source">The sequence of values to project.</param>
        /// <param name="projection">The projection function to apply, providing the source element and the previous element.</param>
        /// <returns>The resulting sequence of projected values.</returns>
        public static IEnumerable<TResult> SelectWithPrevious<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TSource, TResult> projection)
        {
            // The enumerator is disposed when iteration completes or the consumer stops early.
            using var iterator = source.GetEnumerator();
            // On the first call the previous value is default(TSource), which is null for
            // reference types and zero for numbers. Projections must accept that value.
            TSource previous = default;

            while (iterator.MoveNext())
            {

                // The previous element is passed as the first argument and the current element as
                // the second. For { 1, 2, 3 } the calls are (0, 1), (1, 2), (2, 3).
                yield return projection(previous, iterator.Current);
                // Assigned after the yield, so the current element becomes "previous" only for the
                // next call.
                previous = iterator.Current;

            }

        }



        /// <summary>
        /// LINQ extension that adds a separator between an element sequence
        /// </summary>
        /// <typeparam name="TElement">Any Type of Element that can go into a IEnumerable</typeparam>
        /// <param name="source">The source element sequence</param>
        /// <param name="seperatorFunc">Function that returns a seperator when called (Should return same value per call)</param>
        /// <returns>Element sequence with Seperator elements injected.</returns>
        public static IEnumerable<TElement> AddSeparatorElements<TElement>(this IEnumerable<TElement> source, Func<TElement> seperatorFunc)
        {
            // Tracks whether anything has been emitted, so a separator goes only between elements:
            // n elements give n - 1 separators, and an empty or single-element source gets none.
            bool first = true;
            foreach (var element in source)
            {
                if (first)
                {
                    yield return element;
                    first = false;
                }
                else
                {
                    // The separator function runs once per gap, at the moment that gap is
                    // enumerated, so a function returning fresh objects gives each gap its own
                    // instance.
                    yield return seperatorFunc();
                    yield return element;
                }
            }
        }

        /// <summary>
        /// LINQ extension that adds a seperator between an element sequence
        /// </summary>
        /// <typeparam name="TElement">Any Type of Element that can go into a IEnumerable</typeparam>
        /// <param name="source">The source element sequence</param>
        /// <param name="seperator">Seperator element to inject.</param>
        /// <returns>Element sequence with Seperator elements injected.</returns>
        public static IEnumerable<TElement> AddSeparatorElements<TElement>(this IEnumerable<TElement> source, TElement seperator) => AddSeparatorElements(source, seperator.AsFunc());

        /// <summary>Sequence extension that filters null values by a non-nullable predicate.</summary>
        /// <param name="source">The sequence to filter.</param>
        /// <returns>An iterator that returns the elements of this sequence that are not null.</returns>
        public static IEnumerable<TElement> WhereNotNull<TElement>(this IEnumerable<TElement> source) => source.Where(DelegateExtensions.IsNotNull<TElement>);

        /// <summary>
        ///  LINQ extension that applies a filter and then selector when enumerated
        /// </summary>
        /// <typeparam name="TSource">Source Container Type</typeparam>
        /// <typeparam name="TResult">Output Container Type</typeparam>
        /// <param name="source">Source sequence</param>
        /// <param name="selector">Selection Method</param>
        /// <param name="predicate">Selection Filter</param>
        /// <returns>Output sequence</returns>
        public static IEnumerable<TResult> SelectWhere<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector, Func<TSource, bool> predicate)
        {
            // The predicate runs on the source element before projection, so the selector is never
            // called on rejected elements.
            return source.Where(predicate).Select(selector);
        }

        /// <summary>Sequence extension that filters elements that match a predicate.</summary>
        /// <param name="source">The sequence to filter.</param>
        /// <param name="predicate">A predicate that matches the elements that should not be returned by this iterator.</param>
        /// <returns>An iterator that returns the elements of this sequence that do not match the specified <see cref="predicate"/></returns>
        public static IEnumerable<TSource> WhereNot<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => source.Where(t => !predicate(t));

        /// <summary>
        /// Sequence extension that converts a source sequence by trying to parse
        /// each item, and returning succesfully parsed results in the target sequence.
        /// Non-parsable source items are omitted from the target sequence.
        /// </summary>
        /// <typeparam name="T">Type of the source items.</typeparam>
        /// <typeparam name="U">Type of the parsed items.</typeparam>
        /// <param name="src">The source sequence.</param>
        /// <param name="tryParse">A function to attmept to parse each item.</param>
        /// <returns>An iterator that returns the successfully parsed items.</returns>
        public static IEnumerable<U> TrySelect<T, U>(this IEnumerable<T> src, TryParseDelegate<T, U> tryParse)
        {
            // Elements that fail to parse are skipped without notice, so the output may be shorter
            // than the source, and it is empty if nothing parses.
            foreach (T t in src)
            {
                // The out value is used only when tryParse reports success. On failure it is
                // discarded.
                if (tryParse(t, out U u)) yield return u;
            }
        }


        /// <summary>Sequence extension that tests whether a sequence is distinct, using the default comparer for <see cref="T"/>.</summary>
        /// <param name="source">The sequence in which to test the uniqueness of the elements.</param>
        /// <returns>True if all the elements of the specified sequence are unique, otherwise False.</returns>
        public static bool SequenceDistinct<T>(this IEnumerable<T> source) => SequenceDistinct(source, EqualityComparer<T>.Default);

        /// <summary>
        /// Sequence extension that tests whether a sequence is distinct, by comparing each item using the specified comparer.
        /// </summary>
        /// <param name="source">The sequence in which to test the uniqueness of the elements.</param>
        /// <param name="comparer">A comparer to use to test the uniqueness of each item.</param>
        /// <returns>True if all the elements of the specified sequence are unique, otherwise False.</returns>
        public static bool SequenceDistinct<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            // The comparer decides what counts as a duplicate. A null comparer makes HashSet use
            // the default comparer.
            var hashSet = new HashSet<T>(comparer);
            // HashSet.Add returns false for an element already present, and All stops at the first
            // false, so enumeration ends at the first duplicate. An empty sequence is distinct
            // (true).
            return source.All(hashSet.Add);
        }

        /// <summary>Sequence extension that tests whether a sequence is distinct, using a selector to determine uniqueness.</summary>
        /// <param name="source">The sequence in which to test the uniqueness of the elements.</param>
        /// <param name="valueSelector">A function that returns a unique value for each element of the sequence. Non-unique values will result in a False resulting value.</param>
        /// <returns>The resulting value will be True if all the elements of the specified sequence are unique, otherwise False.</returns>
        public static bool SequenceDistinct<T>(this IEnumerable<T> source, Func<T, object> valueSelector) =>
             SequenceDistinct<T>(source, EqualityComparers.FromValueSelector(valueSelector));

        /// <summary>Sequence extension that returns all the non distinct elements of a sequence, using the specified comparer to determine equality between items.</summary>
        /// <param name="source">The sequence in which to determine whether its elements are distinct.</param>
        /// <param name="comparer">The equality comparer used to determine equality between items.</param>
        /// <returns>An iterator over only the duplicate items in the sequence.</returns>
        public static ISet<T> NonDistinctElements<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            // Records each element the first time it is seen, so Add fails only for second and
            // later occurrences.
            var hashSet = new HashSet<T>(comparer);
            // The result set collapses repeated duplicates under the same comparer: { 1, 2, 2, 2,
            // 3, 3 } gives { 2, 3 }. The element kept for each value is its second occurrence. The
            // source is enumerated in full when the set is built.
            return source.WhereNot(hashSet.Add).ToHashSet_20(comparer);
        }

        /// <summary>Sequence extension that returns all the non distinct elements of a sequence, using a default comparer to determine equality between items.</summary>
        /// <param name="source">The sequence in which to determine whether its elements are distinct.</param>
        /// <param name="keySelector">A function to extract the key for a given item.</param>
        /// <returns>An iterator over only the duplicate items in the sequence.</returns>
        public static ISet<T> NonDistinctElementsBy<T, U>(this IEnumerable<T> source, Func<T, U> keySelector)
        {
            // Duplicates are detected by key with the default comparer of U.
            var set = new HashSet<U>();
            // The result set compares whole elements with the default comparer of T, not keys, so
            // two elements with the same key that are unequal as T can both appear. Only second
            // and later occurrences per key are collected.
            return source.WhereNot(x => set.Add(keySelector(x))).ToHashSet_20();
        }

        /// <summary>Sequence extension that analyzes two seuqneces and returns a sequence of members of <see cref="source"/> which keys are not found in the <see cref="target"/>.</summary>
        /// <param name="source">The source sequence to compare.</param>
        /// <param name="target">The target sequence to compare with.</param>
        /// <param name="keySelector">Function used to extract the key of each element of source and target.</param>
        /// <returns>A sequences containing the elements of <see cref="source"/> that have keys not in <see cref="target"/></returns>
        public static IEnumerable<T> ExceptBy<T, U>(this IEnumerable<T> source, IEnumerable<T> target, Func<T, U> keySelector)
        {
            // The target is read once, eagerly, at call time. Later changes to target are not seen
            // when the result is enumerated.
            var excludeSet = new HashSet<U>(target.Select(keySelector).Distinct());
            // The source is filtered lazily, and keySelector runs on each source element at
            // enumeration time.
            return source.Where(x => !excludeSet.Contains(keySelector(x)));
        }

        /// <summary>Sequence extension that analyzes a sequence and returns all the non distinct elements, using the default comparer.</summary>
        /// <param name="source">The sequence in which to determine whether its elements are distinct.</param>
        /// <returns>An iterator over only the non distinct items in the sequence.</returns>
        public static ISet<T> NonDistinctElements<T>(this IEnumerable<T> source) => source.NonDistinctElements(EqualityComparer<T>.Default);

        /// <summary>
        /// Sequence extension that converts any sequence into a HashSet.
        /// This method will convert a null sequence to an empty hashset.
        /// </summary>
        /// <typeparam name="TSource">Source sequence element type.</typeparam>
        /// <typeparam name="TResult">Result sequence element type</typeparam>
        /// <param name="source">Source sequence to convert.</param>
        /// <param name="selector">Selector to use to select the output element.</param>
        /// <returns>A HashSet containing the selected elements of the source sequence, or an empty HashSet if the source is null.</returns>
        public static HashSet<TResult> ToNonNullHashSet<TSource, TResult>(
                this IEnumerable<TSource> source,
                Func<TSource, TResult> selector)
        => source?.Select(selector).ToHashSet_20() ?? new();


        /// <summary>
        /// Sequence extension that converts any sequence into a HashSet, using the default equality comparer.
        /// </summary>
        /// <typeparam name="T">Source sequence element type.</typeparam>
        /// <param name="source">Source sequence to convert.</param>
        /// <returns>A HashSet containing all of the elements of the source sequence.</returns>
        public static HashSet<T> ToHashSet_20<T>(this IEnumerable<T> source)
        => new HashSet<T>(source);

        /// <summary>Sequence extension that converts any sequence into a HashSet.</summary>
        /// <typeparam name="T">Source sequence element type.</typeparam>
        /// <param name="source">Source sequence to convert.</param>
        /// <param name="comparer">The equality comparer to use to test the uniqueness of the elements, or null to use the default comparer.</param>
        /// <returns>A HashSet containing all of the elements of the source sequence.</returns>
        public static HashSet<T> ToHashSet_20<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer)
        => new HashSet<T>(source, comparer);

        /// <summary>Sequence extension that adds a sequence to the given HashSet.</summary>
        /// <param name="source">The HashSet to recieve the new elements.</param>
        /// <param name="range">Sequence that contains the items to add to the HashSet.</param>
        public static void AddRange<T>(this HashSet<T> source, IEnumerable<T> range)
        {
            // A null range is treated as empty and leaves the set unchanged. A null set is not
            // checked here.
            if (range == null) return;
            // Elements already in the set are ignored because HashSet.Add returns false for them.
            range.DoForEach(r => source.Add(r));
        }


        /// <summary>
        /// Sequence extension that converts a sequence of key-value pairs into a dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type for the new dictionary's key.</typeparam>
        /// <typeparam name="TValue">A type for the new dictionary's value</typeparam>
        /// <param name="src">The sequence of key-value pairs to convert.</param>
        /// <returns>A dictionary of the key-pair values of this sequence. Items will use the default equality comparer of TKey.</returns>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<Tuple<TKey, TValue>> src)
         => src.ToDictionary(EqualityComparer<TKey>.Default);

        /// <summary>
        /// Sequence extension that converts a sequence of key-value pairs into a dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type for the new dictionary's key.</typeparam>
        /// <typeparam name="TValue">A type for the new dictionary's value</typeparam>
        /// <param name="src">The sequence of key-value pairs to convert.</param>
        /// <param name="comparer">The equality comparer to use to compare the key values. A value of null makes it use the default comparer of <see cref="TKey"/></param>
        /// <returns>A dictionary of the key-pair values of this sequence. Items will use the specified <see cref="comparer"/></returns>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<Tuple<TKey, TValue>> src, IEqualityComparer<TKey> comparer)
         => src.ToDictionary(t => t.Item1, t => t.Item2, comparer);

        /// <summary>Sequence extension that converts a sequence of elements into an IDictionary which allows a null key.</summary>
        /// <typeparam name="Src">The source sequence's element type.</typeparam>
        /// <typeparam name="K">The result sequence's key type.</typeparam>
        /// <typeparam name="V">The result sequence's value type.</typeparam>
        /// <param name="src">The source sequence to convert into an IDictionary.</param>
        /// <param name="keySelector">A function to select the key from each element of the source sequence.</param>
        /// <param name="valueSelector">A function to select the value from each element of the source sequence.</param>
        /// <param name="keyComparer">The equality comparer to use to compare the key values. A value of null makes it use the default <see cref="IEqualityComparer{K}"/> for <see cref="K"/></param>
        /// <returns>An IDictionary containing each of the pairs found using the key selector, value selector, and an equality comparer.</returns>
        public static IDictionary<K, V> ToDictionaryNullableKey<Src, K, V>(
            this IEnumerable<Src> src,
            Func<Src, K> keySelector,
            Func<Src, V> valueSelector,
            IEqualityComparer<K> keyComparer)
        {
            // Entries are added eagerly in source order. How repeated keys are handled is up to
            // the dictionary's Add.
            IDictionary<K, V> dict = new NullableKeyDictionary<K, V>(keyComparer);
            foreach (Src s in src)
                dict.Add(keySelector(s), valueSelector(s));
            return dict;
        }

        /// <summary>Sequence extension that converts a sequence of elements into an IDictionary which allows a null key.</summary>
        /// <typeparam name="Src">The source sequence's element type.</typeparam>
        /// <typeparam name="K">The result sequence's key type.</typeparam>
        /// <typeparam name="V">The result sequence's value type.</typeparam>
        /// <param name="src">The source sequence to convert into an IDictionary.</param>
        /// <param name="keySelector">A function to select the key from each element of the source sequence.</param>
        /// <param name="valueSelector">A function to select the value from each element of the source sequence.</param>
        /// <returns>An IDictionary containing each of the pairs found using the key selector, value selector, and an equality comparer.</returns>
        public static IDictionary<K, V> ToDictionaryNullableKey<Src, K, V>(
            this IEnumerable<Src> src,
            Func<Src, K> keySelector,
            Func<Src, V> valueSelector) => src.ToDictionaryNullableKey(keySelector, valueSelector, EqualityComparer<K>.Default);

        /// <summary>Sequence extension that converts a sequence of elements into an IDictionary which allows a null key.</summary>
        /// <typeparam name="Src">The source sequence's element type.</typeparam>
        /// <typeparam name="K">The result sequence's key type.</typeparam>
        /// <param name="src">The source sequence to convert into an IDictionary.</param>
        /// <param name="keySelector">A function to select the key from each element of the source sequence.</param>
        /// <returns>An IDictionary containing each of the pairs found using the key selector, value selector, and an equality comparer.</returns>
        public static IDictionary<K, Src> ToDictionaryNullableKey<Src, K>(
            this IEnumerable<Src> src,
            Func<Src, K> keySelector) => src.ToDictionaryNullableKey(keySelector, s => s, EqualityComparer<K>.Default);

        /// <summary>Sequence extension that converts a sequence of elements into an IDictionary which allows a null key.</summary>
        /// <typeparam name="Src">The source sequence's element type.</typeparam>
        /// <typeparam name="K">The result sequence's key type.</typeparam>
        /// <param name="src">The source sequence to convert into an IDictionary.</param>
        /// <param name="keySelector">A function to select the key from each element of the source sequence.</param>
        /// <param name="keyComparer">The equality comparer to use to compare the key values. A value of null makes it use the default <see cref="IEqualityComparer{K}"/> for <see cref="K"/></param>
        /// <returns>An IDictionary containing each of the pairs found using the key selector, value selector, and an equality comparer.</returns>
        public static IDictionary<K, Src> ToDictionaryNullableKey<Src, K>(
            this IEnumerable<Src> src,
            Func<Src, K> keySelector,
            IEqualityComparer<K> keyComparer) => src.ToDictionaryNullableKey(keySelector, s => s, keyComparer);

        /// <summary>
        /// Sequence extension that sequence of key-value pairs into one with a nullable key.
        /// If the source sequence's key type is not nullable, it will just be converted to an IDictionary.
        /// </summary>
        /// <typeparam name="Src">The element type in the source sequence.</typeparam>
        /// <typeparam name="K">The key type of both the source and result sequence.</typeparam>
        /// <param name="src">Source sequence to convert into a nullable key dictionary.</param>
        /// <returns>A dictionary with nullable keys for the source sequence.</returns>
        public static IDictionary<K, Src> ToNullableDictionary<Src, K>(this IDictionary<K, Src> src) => new NullableDictionary<K, Src>(src);


        /// <summary>
        /// Extends IEnumerable&lt;KeyValuePair@lt;K,Vin>>
        /// <para>
        ///     Converts the Value of the IEnumerable&lt;KeyValuePair&lt;K,Vin>>
        ///     and returns a Dictionary&lt;K,Vout>
        /// </para>
        /// </summary>
        /// <typeparam name="K">The type of Key</typeparam>
        /// <typeparam name="Vin">The type of the Value in IEnumerable&lt;KeyValuePair&lt;K,Vin>></typeparam>
        /// <typeparam name="Vout">The type of the Value in the output Dictionary&lt;K,Vout></typeparam>
        /// <param name="src">The IEnumerable&lt;KeyValuePair&lt;K,Vin>> input</param>
        /// <param name="mapper">The delegate that maps the Vin to Vout</param>
        /// <returns>Returns a Dictionary&lt;K,Vout></returns>
        public static Dictionary<K, Vout> MapValues<K, Vin, Vout>(this IEnumerable<KeyValuePair<K, Vin>> src, Func<Vin, Vout> mapper)
         => src.ToDictionary(kvp => kvp.Key, kvp => mapper(kvp.Value));


        /// <summary>
        /// Helper function to produce a hash code, via a hash code delegate, of a sequence of values.
        /// </summary>
        /// <typeparam name="T">The type of element that the values sequence holds.</typeparam>
        /// <param name="values">The sequence of values to hash.</param>
        /// <param name="hashCodeFunc">An element hash code function that produces a hash code for the given element.</param>
        /// <returns>An integer value that is a hash code representing the given sequence.</returns>
        public static int SequenceHashCode<T>(this IEnumerable<T> values, Func<T, int> hashCodeFunc) =>
             values.Select(hashCodeFunc).Aggregate(10007, (state, hashCode) => state.HashWith(hashCode));

        /// <summary>
        /// Helper function to produce a hash code of a sequence of values using the provided equality comparer to compute the elements hash codes.
        /// </summary>
        /// <typeparam name="T">The type of element that the values sequence holds.</typeparam>
        /// <param name="values">The sequence of values to hash.</param>
        /// <param name="comparer">An equality comparer that will be used to retrieve the hash code of each element in the sequence.</param>
        /// <returns>An integer value that is a hash code representing the given sequence.</returns>
        public static int SequenceHashCode<T>(this IEnumerable<T> values, IEqualityComparer<T> comparer) => values.SequenceHashCode(comparer.GetHashCode);

        /// <summary>
        /// Helper function to produce a hash code of a sequence of values using the elements GetHashCode method.
        /// </summary>
        /// <typeparam name="T">The type of element that the values sequence holds.</typeparam>
        /// <param name="values">The sequence of values to hash.</param>
        /// <returns>An integer value that is a hash code representing the given sequence.</returns>
        public static int SequenceHashCode<T>(this IEnumerable<T> values) => values.SequenceHashCode(t => t.GetHashCode());


        /// <summary>General extension that generates a sequence containing the cartesian product of two source sequences, reduced by a specified function.</summary>
        /// <typeparam name="T">The type of first sequence's elements.</typeparam>
        /// <typeparam name="U">The type of second sequence's elements.</typeparam>
        /// <typeparam name="V">The type of the resulting sequence.</typeparam>
        /// <param name="fst">The first source sequence.</param>
        /// <param name="snd">The second source sequence.</param>
        /// <param name="func">A function to reduce the products of each pair of elements in the cartesian product using.</param>
        /// <returns>A sequence of the cartesian product of the sequences, reduced using the projection function.</returns>
        public static IEnumerable<V> CartesianProductWith<T, U, V>(this IEnumerable<T> fst, IEnumerable<U> snd, Func<T, U, V> func)
        {
            // The second sequence is materialised once, so it is not re-enumerated for each
            // element of the first sequence.
            IReadOnlyCollection<U> sndCol = snd.ToReadOnlyCollection();
            // Results come grouped by the first sequence's elements: for { 1, 2 } and { a, b } the
            // order is (1, a), (1, b), (2, a), (2, b). The first sequence is read lazily.
            return fst.SelectMany(t => sndCol.Select(u => func(t, u)));

        }

        /// <summary>Converts a sequence into a read only collection</summary>
        /// <param name="src">Values sequence to be turned into a read only collection.</param>
        /// <returns>A read only collection containing the values of the source sequence.</returns>
        public static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> src)
        {
            // The case order matters. List<T> and arrays already implement IReadOnlyCollection<T>,
            // so they hit the first case and come back as the same instance, with no copy.
            switch (src)
            {
                case IReadOnlyCollection<T> readOnlySrc:
                    return readOnlySrc;
                case IList<T> list:
                    return list.AsReadOnly();
                case ICollection<T> collection:
                    return collection.AsReadOnly();
                default:
                    // Plain iterators are copied, so the result is a snapshot that is enumerated
                    // once.
                    return src.ToList();
            }
        }

        /// <summary>Converts a sequence into a read only collection</summary>
        /// <param name="src">Values sequence to be turned into a read only collection.</param>
        /// <returns>A read only collection containing the values of the source sequence.</returns>
        public static IReadOnlyList<T> ToReadOnlyList<T>(this IEnumerable<T> src)
        {
            switch (src)
            {
                // An existing IReadOnlyList, such as a List<T> or an array, is returned as is.
                // Later changes to it are visible through the result.
                case IReadOnlyList<T> readOnlyList:
                    return readOnlyList;
                case IList<T> list:
                    // ReadOnlyCollection wraps the list without copying, so changes to the
                    // underlying list remain visible.
                    return new ReadOnlyCollection<T>(list);
                default:
                    // Anything else is copied, so a lazy source is enumerated exactly once here.
                    return src.ToList().AsReadOnly();

            }
        }


        /// <summary>Conditionally prepends a default empty sequence onto another sequence.</summary>
        /// <typeparam name="T">The element type of each element of the sequences.</typeparam>
        /// <param name="fst">The first sequence to concatenate.</param>
        /// <param name="snd">The second sequence to concatenate.</param>
        /// <returns>If <see cref="snd"/> is null, returns <see cref="fst"/>, otherwise performs a standard concatenation.</returns>
        public static IEnumerable<T> ConcatDefaultEmpty<T>(this IEnumerable<T> fst, IEnumerable<T> snd) => snd == null ? fst : fst.Concat(snd);

        /// <summary>Conditionally processes a sequence with the specified function, if the <see cref="condition"/> is met.</summary>
        /// <typeparam name="T">The underlying type of the values sequence.</typeparam>
        /// <param name="condition">The condition to determine if the function should be performed.</param>
        /// <param name="func">The function that should be performed if the condition is met. Otherwise, the function should only perform on the source <see cref="values"/></param>
        /// <returns>The result of performing the function if condition is met.</returns>
        public static IEnumerable<T> AndIf<T>(this IEnumerable<T> values, bool condition, Func<IEnumerable<T>, IEnumerable<T>> func) =>
            condition ? func(values)
                      : values;

        /// <summary>Sequence extension that ensures that a null sequence is an empty sequence.</summary>
        /// <param name="src">The sequence to evaluate to determine if it is non-null. If it is non-null, it is returned instead of the default sequence</param>
        /// <returns>If <see cref="src"/> is null, it returns and instance of <see cref="Enumerable.Empty{TResult}()"/></returns>
        public static IEnumerable<T> DefaultEmpty<T>(this IEnumerable<T> src) => src ?? Enumerable.Empty<T>();

        /// <summary>Performs a String.Join on the values in this sequence</summary>
        /// <param name="values">String Sequence to .Join()</param>
        /// <returns>Solidified .Reduce() of <see cref="values"/></returns>
        public static string StringJoin(this IEnumerable<string> values) => values.StringJoin(", ");
        /// <param name="separator">Value to be the delimiter between values in the output string.</param>
        public static string StringJoin(this IEnumerable<string> values, string separator) => string.Join(separator, values);

        /// <summary>Sequence extension that maps each element to an element containing the value and its index as a tuple.</summary>
        /// <typeparam name="T">The source sequence's element type.</typeparam>
        /// <param name="src">The source sequence.</param>
        /// <returns>A sequence whose elements are the value of the source sequence and its index.</returns>
        public static IEnumerable<(T, int)> WithIndex<T>(this IEnumerable<T> src) => src.Select((item, index) => (item, index));

        /// <summary>Sequence extension that generates a sequence of accumulated values based on a seed value and an folding function.
        /// In contrast to a standard scan, this method does not include the seed as its first value.</summary>
        /// <typeparam name="T">The source sequence's element type.</typeparam>
        /// <typeparam name="U">The type of the elements produced by the folding function and the results of this function.</typeparam>
        /// <param name="src">The source sequence to scan.</param>
        /// <param name="seed">The initial accumulator value.</param>
        /// <param name="folder">An accumulator function to be invoked on each element.</param>
        /// <returns>A sequence of accumulator values.</returns>
        public static IEnumerable<U> ScanWithoutSeed<T, U>(this IEnumerable<T> src, U seed, Func<U, T, U> folder)
        {
            // The seed itself is not yielded. Seed 0 with addition over { 1, 2, 3 } yields 1, 3,
            // 6, and an empty source yields nothing.
            U state = seed;
            foreach (T t in src)
            {
                // Each step folds onto the previous result, so the folder sees the accumulated
                // state, not the seed again.
                state = folder(state, t);
                yield return state;
            }
        }

        /// <summary>Sequence extension that generates a sequence of accumulated values based on a seed value and an folding function.</summary>
        /// <typeparam name="T">The source sequence's element type.</typeparam>
        /// <typeparam name="U">The type of the elements produced by the folding function and the results of this function.</typeparam>
        /// <param name="src">The source sequence to scan.</param>
        /// <param name="seed">The initial accumulator value.</param>
        /// <param name="folder">An accumulator function to be invoked on each element.</param>
        /// <returns>A sequence of accumulator values.</returns>
        public static IEnumerable<U> Scan<T, U>(this IEnumerable<T> src, U seed, Func<U, T, U> folder) => src.ScanWithoutSeed(seed, folder).Prepend(seed);


        /// <summary>Sequence extension that determines whether all results in a sequence are <see cref="CanResult.Success"/>.</summary>
        /// <typeparam name="T">The element type of the source sequence.</typeparam>
        /// <param name="values">A sequence of values to apply the projection</param>
        /// <param name="predicate">A function that will return a <see cref="CanResult"/> result when passed an element of the type <see cref="T"/></param>
        /// <returns>True if all elements of the sequence are <see cref="CanResult.Success"/>, otherwise False</returns>
        public static CanResult All<T>(this IEnumerable<T> values, Func<T, CanResult> predicate)
        {
            // Returns the first failing result itself, keeping its details, and stops evaluating
            // the remaining elements. An empty sequence yields Success.
            foreach (CanResult r in values.Select(predicate)) { if (r.Cannot) return r; }
            return CanResult.Success;
        }

        // Performs a projection with the possibility of failing with a null result
        // forwards the resulting sequence of non-null results
        /// <summary> Sequence extension that chooses and returns non-null results from a source sequence of value results.</summary>
        /// <typeparam name="T">Source sequence element type</typeparam>
        /// <typeparam name="U">Result sequence element type</typeparam>
        /// <param name="src">Source sequence of values.</param>
        /// <param name="nullableMap">Projection function to attempt upon each element of the source sequence.</param>
        /// <returns>Sequence of non-null results of the projection.</returns>
        public static IEnumerable<U> Choose<T, U>(this IEnumerable<T> src, Func<T, U> nullableMap) where U : class
        {
            foreach (var t in src)
            {
                // The projection runs exactly once per element, and only non-null results are
                // passed on.
                var u = nullableMap(t);
                if (u != null)
                {
                    yield return u;
                }
            }
        }

        // Performs a projection with the possibility of failing with a null result
        // forwards the resulting sequence of non-null results
        /// <summary> Sequence extension that chooses and returns non-null results from a source sequence of value results.</summary>
        /// <typeparam name="T">Source sequence element type</typeparam>
        /// <typeparam name="U">Result sequence element type</typeparam>
        /// <param name="src">Source sequence of values.</param>
        /// <param name="nullableMap">Projection function to attempt upon each element of the source sequence.</param>
        /// <returns>Sequence of non-null results of the projection.</returns>
        public static IEnumerable<U> Choose<T, U>(this IEnumerable<T> src, Func<T, U?> nullableMap) where U : struct
        {
            foreach (var t in src)
            {
                U? u = nullableMap(t);
                // The nullable-value overload unwraps the result, so callers receive U rather than
                // U?.
                if (u.HasValue)
                    yield return u.Value;
            }
        }


        /// <summary>Sequence extension that obtains the sequence with the highest value.</summary>
        /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
        /// <param name="src">The source sequence to obtain the maximum from.</param>
        /// <param name="comparer">A method that compares two values and returns 0 or less if the left item is lesser or equal, and 1 or greater if it is greater than the right item.</param>
        /// <returns>The element of the source sequence with the greatest value, according to the comparer</returns>
        public static T MaxBy<T>(this IEnumerable<T> src, Func<T, T, int> comparer) => src.Aggregate((x, y) => comparer(x, y) > 0 ? x : y);

        /// <summary>Sequence extension that obtains the sequence with the highest value.</summary>
        /// <param name="comparer">A method that compares two values and returns a value less than zero if the left item comes before the right item, zero if both items have the same sorted oprder, or a value greater than zero if the left item comes after the right item.</param>
        public static T MaxBy<T>(this IEnumerable<T> src, IComparer<T> comparer) => src.MaxBy(comparer.Compare);


        /// <summary>Sequence extension that obtains the sequence with the lowest value.</summary>
        /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
        /// <param name="src">The source sequence to obtain the maximum from.</param>
        /// <param name="comparer">A method that compares two values and returns 0 or less if the left item is lesser or equal, and 1 or greater if it is greater than the right item.</param>
        /// <returns>The element of the source sequence with the least value, according to the comparer</returns>
        public static T MinBy<T>(this IEnumerable<T> src, Func<T, T, int> comparer) => MinBy(src, Comparer<T>.Create(comparer.Invoke));

        /// <summary>Sequence extension that obtains the sequence with the lowest value.</summary>
        /// <param name="comparer">A method that compares two values and returns a value less than zero if the left item comes before the right item, zero if both items have the same sorted oprder, or a value greater than zero if the left item comes after the right item.</param>
        public static T MinBy<T>(this IEnumerable<T> src, IComparer<T> comparer) => src.MaxBy(comparer.Reverse());



        /// <summary>Sequence extension that determines whether a sequence has any elements. This is the reverse of <see cref="Enumerable.Any{TSource}(IEnumerable{TSource})"/></summary>
        /// <param name="source">The sequence to verify has no elements.</param>
        /// <returns>True if the sequence has no elements, otherwise False.</returns>
        public static bool None<T>(this IEnumerable<T> source) => !source.Any();

        /// <summary>Sequence extension that determines whether a sequence has any elements. This is the reverse of <see cref="Enumerable.Any{TSource}(IEnumerable{TSource}, Func{TSource, bool})"/></summary>
        /// <param name="source">The sequence to verify has no elements.</param>
        /// <param name="predicate">The source sequence subset to verify has no elements.</param>
        /// <returns>True if no elements of the sequence meet pass to <see cref="predicate"/>, otherwise False</returns>
        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate) => !source.Any(predicate);

        /// <summary>Intiailizes a sequence, declaring it contains multiple. Progress will only be made if there are at least two elements.</summary>
        /// <typeparam name="T">The type that each element of the input sequence contains.</typeparam>
        /// <param name="source">The sequence that needs to verify that it has two or more elements.</param>
        /// <returns>True if the source sequence contains two or more elements; otherwise False.</returns>
        public static bool Many<T>(this IEnumerable<T> source)
        {
            // At most two MoveNext calls are made, so a long or infinite source is not enumerated
            // in full.
            using var iter = source.GetEnumerator();
            // The && short-circuits, so an empty sequence stops after one MoveNext and returns
            // false.
            return iter.MoveNext() && iter.MoveNext();
        }

        /// <summary>Intiailizes a sequence, declaring it contains only one. Progress will only be made if there are at least one element.</summary>
        /// <param name="source">The sequence that needs to verify that it contains only one element.</param>
        /// <returns>True if the source sequence contains only one element; otherwise False.</returns>
        public static bool One<T>(this IEnumerable<T> source)
        {
            // Needs one element present and no second one. A source of two or more stops after two
            // MoveNext calls and returns false.
            using var iter = source.GetEnumerator();
            return iter.MoveNext() && !iter.MoveNext();
        }

        /// <summary>Conventional Linq++ extension method for shortcutting the second element of a sequence.</summary>
        /// <typeparam name="T">The element type in the source</typeparam>
        /// <param name="source">The sequence to access the second element from.</param>
        /// <returns>The second element of the provided sequence.</returns>
        /// <exception cref="InvalidOperationException">Exception is thrown when the source contains less than two items.</exception>
        public static T Second<T>(this IEnumerable<T> source)
        {
            using var iter = source.GetEnumerator();
            // Short-circuit order matters: the second MoveNext runs only when a first element
            // exists. Either failure gives the same exception.
            if (!iter.MoveNext() || !iter.MoveNext())
                throw new InvalidOperationException("Attempted to take the second element of an IEnumerable of insufficient length");
            return iter.Current;
        }

        // convenience functions to avoid having to name predicates
        public static bool All(this IEnumerable<bool> src) => src.All(DelegateExtensions.IdFunc);
        /// <summary>
        /// Stops at the first true value. An empty sequence gives false.
        /// </summary>
        public static bool Any(this IEnumerable<bool> src) => src.Any(DelegateExtensions.IdFunc);


        /// <summary>Key based projection from the the source sequence into the target sequence using the given key ordering.</summary>
        /// <typeparam name="T">The source and target sequence's element type.</typeparam>
        /// <typeparam name="TId">The source sequence's key type.</typeparam>
        /// <param name="source">The source sequence to order.</param>
        /// <param name="order">The key ordering to use for projecting in order from the source.</param>
        /// <param name="idSelector">Function to extract the key from properties of the source sequence's elements.</param>
        /// <returns>A sequence containing the source sequence's elements in the key order provided.</returns>
        public static IEnumerable<T> OrderBySequence<T, TId>(this IEnumerable<T> source, IEnumerable<TId> order, Func<T, TId> idSelector)
        {
            // The whole source is grouped into a lookup on the first MoveNext, not at call time,
            // because this method is an iterator.
            var itemLookup = source.ToLookup(idSelector);
            foreach (var id in order)
            {
                // A lookup returns an empty group for an unknown key, so ids with no matching
                // element produce nothing and do not throw. Source elements whose id never appears
                // in order are left out. An id repeated in order yields its elements again, and
                // elements sharing an id keep their source order.
                foreach (var item in itemLookup[id])
                {
                    yield return item;
                }
            }
        }

        /// <summary>Sequence extension that Zips two IENumerables into one with the value being a Tuple of each value.</summary>
        /// <typeparam name="A">The source sequence's element type.</typeparam>
        /// <typeparam name="B">The parameter sequence's element type.</typeparam>
        /// <param name="a">The source sequence.</param>
        /// <param name="b">The parameter sequence.</param>
        /// <returns>A new sequence with elements of a tuple that contains two values from the parameter and source seqeunces respectively.</returns>
        public static IEnumerable<(A, B)> ZipTuple<A, B>(this IEnumerable<A> a, IEnumerable<B> b) => a.Zip(b, (x, y) => (x, y));


        /// <summary> Invokes an action on every element of the IEnumerable source </summary>
        /// <typeparam name="T">The type of the elements in the source IEnumerable</typeparam>
        /// <param name="source">The source IEnumerable that holds the elements</param>
        /// <param name="action">The action to conduct</param>
        public static void DoForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs eagerly, in enumeration order. An exception from the action stops the loop, and
            // the elements already processed stay processed.
            foreach (T t in source) action(t);
        }

        // Invokes an action on every element of the IEnumerable source including its ordinal position.
        public static void DoForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            // The index counts from 0 in enumeration order.
            int index = 0;
            foreach (T t in source) action(t, index++);
        }

        /// <summary>
        /// LINQ extension method that selects the single occurance from a sequence if one element is selected
        /// by the predicate. Returns default if multiple selected by the predicate or none are selected.
        /// 
        /// Similar to Enumerable.SingleOrDefault but does not throw and instead returns default when multiple
        /// elements are selected by predicate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the IEnumerable source</typeparam>
        /// <param name="src"> The Enumberable source sequence of items to predicate</param>
        /// <param name="predicate"> The predicate shortcut criteria to be applied to one or more elements in the IEnumerable source</param>
        /// <returns>
        /// Returns a single unique element matching the predicate or the default value of T.
        /// 
        /// </returns>
        public static T SingleOrDefaultIfMultipleOrEmpty<T>(this IEnumerable<T> src, Func<T, bool> predicate)
        {
            T result;
            // The predicate is applied lazily, so enumeration stops after the second match rather
            // than scanning the rest.
            using (var en = src.Where(predicate).GetEnumerator())
            {
                // No match gives default(T). A caller cannot tell this apart from a single
                // matching element whose value is default.
                if (!en.MoveNext()) return default;
                result = en.Current;
                // A second match also gives default(T), the same value as "none".
                if (en.MoveNext()) return default;// there was another predicate-fulfilling element, return null
            }
            // Reached only when exactly one element matched.
            return result;
        }

        /// <summary>
        /// Overload of the SingleOrDefaultIfMultipleOrEmpty which will never throw an exception if no element
        /// or multiple elements are selected.
        /// 
        /// Similar to Enumerable.SingleOrDefault but does not throw and instead returns default when multiple
        /// elements are selected by predicate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the IEnumerable source</typeparam>
        /// <param name="src">The Enumberable source sequence of items to predicate</param>
        /// <returns>
        /// Returns a single unique element matching the predicate or the default value of T.
        /// 
        /// If the Enumberable source is empty no element is selected so default is returned.
        /// If the Enumberable source has more than one element there will not be exactly one selection by predicate. Default is returned.
        /// </returns>
        public static T SingleOrDefaultIfMultipleOrEmpty<T>(this IEnumerable<T> src) => src.SingleOrDefaultIfMultipleOrEmpty(t => true);


        /// <summary> LINQ extension method that selects the Keys from an ILookup source </summary>
        /// <typeparam name="K">The Key type to be extracted</typeparam>
        /// <typeparam name="V">The Value within K</typeparam>
        /// <param name="src"> ILookup source sequence</param>
        /// <returns>Returns the Keys that belong to the source.</returns>
        public static IEnumerable<K> Keys<K, V>(this ILookup<K, V> src) => src.Select(g => g.Key);


        /// <summary>Sequence extension analogous to String.StartsWith()</summary>
        /// <param name="src">Sequence to be verified has given prefix.</param>
        /// <param name="prefix">Sequence to test if src starts with.</param>
        /// <param name="comp">Comparison function to compare corresponding elements of sequences.</param>
        /// <returns>True if <see cref="src"/>'s initial sequenc of elements matches all criteria of the prefix sequence's elements. Otherwise, false.</returns>
        public static bool StartsWith<T>(this IEnumerable<T> src, IEnumerable<T> prefix, Func<T, T, bool> comp)
        {
            // The source is read only as far as the prefix is long, so a long or infinite source
            // is fine when the prefix is finite.
            using var srcIter = src.GetEnumerator();
            using var preIter = prefix.GetEnumerator();
            // An empty prefix never enters the loop, so every sequence starts with it.
            while (preIter.MoveNext())
            {
                // A source shorter than the prefix cannot start with it.
                if (!srcIter.MoveNext()) return false;
                // The comparison receives the source element first and the prefix element second.
                if (!comp(srcIter.Current, preIter.Current)) return false;
            }
            return true;
        }

        /// <summary>Sequence extension analogous to String.StartsWith()</summary>
        /// <param name="src">Sequence to be verified has given prefix.</param>
        /// <param name="prefix">Sequence to test if src starts with.</param>
        /// <returns>True if <see cref="src"/>'s initial sequenc of elements matches all criteria of the prefix sequence's elements. Otherwise, false.</returns>
        public static bool StartsWith<T>(this IEnumerable<T> src, IEnumerable<T> prefix) => src.StartsWith(prefix, EqualityComparer<T>.Default.Equals);

        /// <summary>
        /// Solution to the Bug (but not the design) of the previous overload for applying to Polymorphism.
        /// Sequence extension analogous to String.StartsWith()
        /// </summary>
        /// <param name="src">Sequence to be verified has given prefix.</param>
        /// <param name="predicates">Sequence to test if src starts with.</param>
        /// <returns>True if <see cref="src"/>'s initial sequenc of elements matches all criteria of the prefix sequence's elements. Otherwise, false.</returns>
        public static bool StartsWith<T>(this IEnumerable<T> src, IEnumerable<Func<T, bool>> predicates)
        {
            using var srcIter = src.GetEnumerator();
            using var preIter = predicates.GetEnumerator();
            // Each predicate is matched with the source element at the same position, and an empty
            // predicate sequence gives true.
            while (preIter.MoveNext())
            {
                if (!srcIter.MoveNext()) return false;
                if (!preIter.Current(srcIter.Current)) return false;
            }
            return true;
        }



        /// <summary>Sequence extension analogous to String.EndsWith():</summary>
        /// <typeparam name="T">Sequence's element type</typeparam>
        /// <param name="src">Sequence to be verified has given prefix.</param>
        /// <param name="postfix">Sequence to test if src ends with.</param>
        /// <param name="comp">Comparer that is used to compare corresponding elements of the source and provied sequence.</param>
        /// <returns>True if <see cref="src"/>'s sequence of elements matches all criteria of the postfix sequence's elements that end the sequence. Otherwise, false.</returns>
        public static bool EndsWith<T>(this IEnumerable<T> src, IEnumerable<T> postfix, Func<T, T, bool> comp)
        {
            // Both sequences are fully materialised, so neither may be infinite. Reversing turns
            // the suffix test into a prefix test on the reversed lists.
            IReadOnlyList<T> srcList = src.ToReadOnlyList();
            IReadOnlyList<T> revSrcList = srcList.Reverse();
            IReadOnlyList<T> postList = postfix.ToReadOnlyList();
            IReadOnlyList<T> revPostList = postList.Reverse();
            // The comparison still receives the source element first and the suffix element
            // second.
            return revSrcList.StartsWith(revPostList, comp);
        }

        /// <summary>Sequence extension analogous to String.EndsWith()</summary>
        /// <param name="src">Sequence to be verified has given prefix.</param>
        /// <param name="postfix">Sequence to test if src ends with.</param>
        /// <returns>True if <see cref="src"/>'s sequence of elements matches all criteria of the postfix sequence's elements that end the sequence. Otherwise, false.</returns>
        public static bool EndsWith<T>(this IEnumerable<T> src, IEnumerable<T> postfix) => src.EndsWith(postfix, EqualityComparer<T>.Default.Equals);

        /// <summary>
        /// Solution to the Bug (but not the design) of the previous overload for applying to Polymorphism.
        /// Sequence extension analogous to String.EndsWith():
        /// </summary>
        /// <param name="src">Sequence to be verified has given prefix.</param>
        /// <param name="predicates">Sequence to test if src ends with.</param>
        /// <returns>True if <see cref="src"/>'s sequence of elements matches all criteria of the postfix sequence's elements that end the sequence. Otherwise, false.</returns>
        public static bool EndsWith<T>(this IEnumerable<T> src, IEnumerable<Func<T, bool>> predicates)
        {
            // The source and the predicates are both materialised and reversed, so the last
            // predicate is tested against the last element.
            IReadOnlyList<T> srcList = src.ToReadOnlyList();
            IReadOnlyList<T> revSrcList = srcList.Reverse();
            IReadOnlyList<Func<T, bool>> predList = predicates.ToReadOnlyList();
            IReadOnlyList<Func<T, bool>> revPredList = predList.Reverse();
            return revSrcList.StartsWith(revPredList);
        }

        /// <summary>Sequence extension analogous to String.IndexOf()</summary>
        /// <typeparam name="T">Sequence's type.</typeparam>
        /// <param name="src">Sequence to search for the subsequence.</param>
        /// <param name="sub">Sequence to find in the source.</param>
        ///<param name="comp">Comparer that is used to compare corresponding elements of the source and provied sequence.</param>
        /// <returns>-1 if not found, else the starting index of the subsequence within the source.</returns>   
        public static int IndexOf<T>(this IEnumerable<T> src, IEnumerable<T> sub, Func<T, T, bool> comp)
        {
            // Both inputs are materialised for indexed access. The search tries every start
            // position, so its cost is about source length times subsequence length.
            var list = src.ToReadOnlyList();
            var subList = sub.ToReadOnlyList();
            // This bound keeps i + j within the list, and a subsequence longer than the source is
            // never tried.
            for (int i = 0; i + subList.Count <= list.Count; i++)
            {
                // Starts false and is set by each comparison, so an empty subsequence never
                // reports a match and the result is -1.
                bool match = false;
                for (int j = 0; j < subList.Count; j++)
                {
                    // Assigns and tests in one step: the first mismatch stops this start position
                    // with match left false.
                    if (!(match = comp(list[i + j], subList[j])))
                    {
                        break;
                    }
                }
                // Returns the earliest start index at which every element matched.
                if (match) return i;
            }
            return -1;
        }

        /// <summary>Sequence extension analogous to String.IndexOf()</summary>
        /// <typeparam name="T">Sequence's type.</typeparam>
        /// <param name="src">Sequence to search for the subsequence.</param>
        /// <param name="sub">Sequence to find in the source.</param>
        /// <returns>-1 if not found, else the starting index of the subsequence within the source.</returns>          
        public static int IndexOf<T>(this IEnumerable<T> src, IEnumerable<T> sub) => src.IndexOf(sub, EqualityComparer<T>.Default.Equals);

        /// <summary>
        /// Solution to the Bug (but not the design) of the previous overload for applying to Polymorphism.
        /// Sequence extension analogous to String.IndexOf()
        /// </summary>
        /// <typeparam name="T">Sequence's type.</typeparam>
        /// <param name="src">Sequence to search for the subsequence.</param>
        /// <param name="predicates">Sequence to find in the source.</param>
        /// <returns>-1 if not found, else the starting index of the subsequence within the source.</returns>
        public static int IndexOf<T>(this IEnumerable<T> src, IEnumerable<Func<T, bool>> predicates)
        {
            var list = src.ToReadOnlyList();
            var predList = predicates.ToReadOnlyList();
            // Same bounds as the comparer overload: predList[j] is tested against the element at i
            // + j.
            for (int i = 0; i + predList.Count <= list.Count; i++)
            {
                // Here too an empty predicate sequence never matches, so the result is -1.
                bool match = false;
                for (int j = 0; j < predList.Count; j++)
                {
                    if (!(match = predList[j](list[i + j])))
                    {
                        break;
                    }
                }
                if (match) return i;
            }
            return -1;
        }

        /// <summary>Sequence extension analogous to String.Contains()</summary>
        /// <typeparam name="T">Underlying Sequences Type.</typeparam>
        /// <param name="src">Sequence to be tested for sub.</param>
        /// <param name="sub">Sequence to test if sequence is contained within src.</param>
        ///<param name="comp">Comparer that is used to compare corresponding elements of the source and provied sequence.</param>
        /// <returns>True if <see cref="sub"/>'s sequence of elements is contained within src. Otherwise, false.</returns>
        public static bool Contains<T>(this IEnumerable<T> src, IEnumerable<T> sub, Func<T, T, bool> comp) => src.IndexOf(sub, comp) != -1;

        /// <summary>Sequence extension analogous to String.Contains()</summary>
        /// <typeparam name="T">Underlying Sequences Type.</typeparam>
        /// <param name="src">Sequence to be tested for sub.</param>
        /// <param name="sub">Sequence to test if sequence is contained within src.</param>
        /// <returns>True if <see cref="sub"/>'s sequence of elements is contained within src. Otherwise, false.</returns>
        public static bool Contains<T>(this IEnumerable<T> src, IEnumerable<T> sub) => src.Contains(sub, EqualityComparer<T>.Default.Equals);

        /// <summary>
        /// Solution to the Bug (but not the design) of the previous overload for applying to Polymorphism.
        /// Sequence extension analogous to String.Contains()
        /// </summary>
        /// <typeparam name="T">Underlying Sequences Type.</typeparam>
        /// <param name="src">Sequence to be tested for sub.</param>
        /// <param name="predicates">Sequence to test if sequence is contained within src.</param>
        /// <returns>True if the sequence of predicates matches a subsequence of src. Otherwise, false.</returns>
        public static bool Contains<T>(this IEnumerable<T> src, IEnumerable<Func<T, bool>> predicates) => src.IndexOf(predicates) != -1;






        /// <summary>Sequences extension that has the same logic as <see cref="ICollection{T}.CopyTo(T[], int)"/>, but allows the user to copy a sequence into an array without the collection count overhead.</summary>
        /// <param name="src">Sequence to enumerate all contents of, to copy over to <see cref="array"/></param>
        /// <param name="srcCount">Length of the source sequence.</param>
        /// <param name="array">Array to be filled with the contents of <see cref="src"/>.</param>
        /// <param name="arrayIndex">Index to resume writing <see cref="src"/> to <see cref="array"/>. Subsequent writes after the default call will resume at this index.</param>
        public static void GenericCopyTo<T>(this IEnumerable<T> src, int srcCount, T[] array, int arrayIndex)
        {
            // These checks use the caller's srcCount and do not count src. The source is
            // enumerated only in the copy loop.
            if (array == null) throw new ArgumentNullException();
            // A negative start index is rejected before anything is written.
            if (arrayIndex < 0) throw new ArgumentOutOfRangeException();
            // Requires room for srcCount elements from arrayIndex onward. For an array of length
            // 10 and arrayIndex 7, srcCount may be at most 3.
            if ((array.Length - arrayIndex) < srcCount) throw new ArgumentException();
            // Elements are written in enumeration order starting at arrayIndex. The index advances
            // only inside this method.
            foreach (T ele in src) array[arrayIndex++] = ele;
        }

    }
}
