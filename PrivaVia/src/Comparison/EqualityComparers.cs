/*
 * Factory methods for IEqualityComparer, almost all built as DelegateEqualityComparer from an
 * equality lambda and a matching hash lambda. Most project each item to a key, a sequence or a
 * nullable, then compare those with object.Equals, SequenceEqual or a supplied comparer. Tuple
 * comparers combine per-element comparers, while And and All compose whole comparers. The private
 * DefaultEqualsFunc and DefaultHashCodeFunc overloads pick sequence or single-value behaviour from
 * the static type of the argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrivaVia.Linq;

namespace PrivaVia.Comparison
{
    public static class EqualityComparers
    {
        /// <summary>
        /// Uses reference identity and RuntimeHelpers.GetHashCode, so any Equals or GetHashCode
        /// overrides on T are ignored.
        /// </summary>
        public static IEqualityComparer<T> ByReference<T>() where T : class
        {
            return new DelegateEqualityComparer<T>(
                (x, y) => x == y,
                RuntimeHelpers.GetHashCode);
        }


        /// <summary>
        /// The selected keys are compared with object.Equals, and a null key hashes to 0, so two
        /// items whose keys are both null are equal.
        /// </summary>
        public static IEqualityComparer<T> FromValueSelector<T>(Func<T, object> valueSelector)
        {
            return new DelegateEqualityComparer<T>(
                (x, y) => DefaultEqualsFunc(valueSelector(x),valueSelector(y)),
                (t) => DefaultHashCodeFunc(valueSelector(t)));
        }

        /// <summary>
        /// Each T is cast through object to U before selection, so a T that is not a U throws
        /// InvalidCastException when it is compared or hashed.
        /// </summary>
        public static IEqualityComparer<T> FromCastValueSelector<T, U>(Func<U, object> valueSelector)
        {
            return new DelegateEqualityComparer<T>(
                (x, y) => DefaultEqualsFunc(valueSelector((U)((object)x)), valueSelector((U)((object)y))),
                (z) => DefaultHashCodeFunc(valueSelector((U)((object)z))));
        }



        /// <summary>
        /// Overload resolution picks the IEnumerable helpers here, so two sequences are equal when
        /// their elements match in order and their lengths match.
        /// </summary>
        public static IEqualityComparer<IEnumerable<T>> SeqComparer<T>()
        {
            return new DelegateEqualityComparer<IEnumerable<T>>(DefaultEqualsFunc, DefaultHashCodeFunc);
        }

        /// <summary>
        /// Because the selector returns IEnumerable&lt;object&gt;, the sequence helpers apply and
        /// the selected elements are compared in order with default equality.
        /// </summary>
        public static IEqualityComparer<TSource> FromSeqValueSelector<TSource>(Func<TSource, IEnumerable<object>> valueSelector)
        {
            return new DelegateEqualityComparer<TSource>(
                (x, y) => DefaultEqualsFunc(valueSelector(x), valueSelector(y)),
                (t) => DefaultHashCodeFunc(valueSelector(t)));
        }

        public static IEqualityComparer<TSource> FromValueSelectorAndEqualityComparer<TSource, TValue>(
            Func<TSource, TValue> valueSelector,
             IEqualityComparer<TValue> comparer
            )
        {
            return new DelegateEqualityComparer<TSource>(
                (x, y) => comparer.Equals(valueSelector(x), valueSelector(y)),
                (t) => comparer.GetHashCode(valueSelector(t)));
        }

        /// <summary>
        /// Nullable values go to the single-value helpers: two nulls are equal and a null hashes to
        /// 0.
        /// </summary>
        public static IEqualityComparer<TSource> FromNullableValueSelector<TSource, TValue>(
            Func<TSource, TValue?> valueSelector
            ) where TValue : struct, IEquatable<TValue>
        {
            return new DelegateEqualityComparer<TSource>(
                (x, y) => DefaultEqualsFunc(valueSelector(x), valueSelector(y)),
                (t) => DefaultHashCodeFunc(valueSelector(t)));
        }

        /// <summary>
        /// Element order matters: the sequences must have the same length and match position by
        /// position under comparer.
        /// </summary>
        public static IEqualityComparer<TSource> FromSeqValueSelectorAndEqualityComparer<TSource, TValue>(
            Func<TSource, IEnumerable<TValue>> valueSelector,
             IEqualityComparer<TValue> comparer
            )
        {
            return new DelegateEqualityComparer<TSource>(
                (x, y) => valueSelector(x).SequenceEqual(valueSelector(y), comparer),
                (t) => valueSelector(t).SequenceHashCode(comparer));
        }

        /// <summary>
        /// Null is replaced by def before comparing and hashing, so null equals def. Example: with
        /// def "none", a null and "none" are equal and hash alike.
        /// </summary>
        public static IEqualityComparer<T> NullToDefaultObjComparer<T>(T def) where T : class
            => new DelegateEqualityComparer<T>(
                    (x, y) => object.Equals(x ?? def, y ?? def),
                    t => (t ?? def).GetHashCode());

        /// <summary>
        /// An empty nullable is replaced by def through GetValueOrDefault; for example, with def 0
        /// a null equals 0.
        /// </summary>
        public static IEqualityComparer<T?> NullToDefaultStructComparer<T>(T def) where T : struct
            => new DelegateEqualityComparer<T?>(
                    (x, y) => object.Equals(x.GetValueOrDefault(def), y.GetValueOrDefault(def)),
                    t => t.GetValueOrDefault(def).GetHashCode());

        /// <summary>
        /// Item1 is compared with t and Item2 with u; the hash starts at 10007 and folds in the two
        /// element hashes in that order.
        /// </summary>
        public static IEqualityComparer<Tuple<T, U>> AsTupleComparer<T, U>(IEqualityComparer<T> t, IEqualityComparer<U> u)
        {
            return new DelegateEqualityComparer<Tuple<T, U>>(
                (x, y) => t.Equals(x.Item1, y.Item1) && u.Equals(x.Item2, y.Item2),
                (o) => 10007.HashWith(t.GetHashCode(o.Item1))
                          .HashWith(u.GetHashCode(o.Item2))
                );
        }

        public static IEqualityComparer<(A Item1, B Item2)> AsValTupleComparer<A, B>(IEqualityComparer<A> t, IEqualityComparer<B> u)
        {
            return new DelegateEqualityComparer<(A, B)>(
                (x, y) => t.Equals(x.Item1, y.Item1) && u.Equals(x.Item2, y.Item2),
                (o) => 10007.HashWith(t.GetHashCode(o.Item1))
                          .HashWith(u.GetHashCode(o.Item2))
                );
        }

        /// <summary>
        /// Three-element version of the same scheme, with each position checked by its own comparer
        /// and hashed in order.
        /// </summary>
        public static IEqualityComparer<(A , B , C)> AsValTupleComparer<A, B, C>(
            IEqualityComparer<A> comparerA, IEqualityComparer<B> comparerB, IEqualityComparer<C> comparerC)
        {
            return new DelegateEqualityComparer<(A, B, C)>(
                (x, y) => comparerA.Equals(x.Item1, y.Item1) 
                        && comparerB.Equals(x.Item2, y.Item2) 
                        && comparerC.Equals(x.Item3, y.Item3) ,
                (o) => 10007.HashWith(comparerA.GetHashCode(o.Item1)).HashWith(comparerB.GetHashCode(o.Item2))
                                                .HashWith(comparerC.GetHashCode(o.Item3))
                );
        }
        
        /// <summary>
        /// And builds the two-comparer composition, while All takes any number of comparers through
        /// MultiEqualityComparer.
        /// </summary>
        public static IEqualityComparer<T> And<T>(this IEqualityComparer<T> cmp1, IEqualityComparer<T> cmp2)
            => new EqualityComparerComposition<T>(cmp1, cmp2);
        public static IEqualityComparer<T> All<T>(IReadOnlyCollection<IEqualityComparer<T>> src)
            => new MultiEqualityComparer<T>(src);
        public static IEqualityComparer<T> All<T>(params IEqualityComparer<T>[] src)
            => new MultiEqualityComparer<T>(src);

        /// <summary>
        /// These overloads are chosen at compile time: arguments typed as IEnumerable go to the
        /// sequence versions, and anything else goes to object.Equals and a null-safe hash of 0.
        /// </summary>
        private static bool DefaultEqualsFunc<T>(IEnumerable<T> values1, IEnumerable<T> values2) => values1.SequenceEqual(values2);

        private static bool DefaultEqualsFunc<T>(T value1, T value2) => object.Equals(value1, value2);

        private static int DefaultHashCodeFunc<T>(IEnumerable<T> values) => values.SequenceHashCode();

        private static int DefaultHashCodeFunc<T>(T value) => value?.GetHashCode() ?? 0;
    }
}
