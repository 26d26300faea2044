/*
 * LINQ-style helpers: lazy append, nullable projection, max and min with a fallback for empty
 * input, and tuple-to-dictionary conversion. They also cover fixed-size batching and scoped access
 * to a raw enumerator, which the Enumerate methods dispose once the callback returns. The
 * enumerator form suits the TakeOrNull helpers for reading items one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Append<T>(this IEnumerable<T> enumerable, T item)
            => enumerable.Concat(new[]{ item });

        public static IEnumerable<T?> AsNullable<T>(this IEnumerable<T> enumerable) where T : struct
            => enumerable.Select(n => new T?(n));
        
        /// <summary>
        /// The Any check covers the empty case, where Max over value types would throw. For
        /// example, an empty list with default -1 gives -1. The source is enumerated twice, once by
        /// Any and once by Max.
        /// </summary>
        public static TMax MaxOrDefault<TSource, TMax>(this IEnumerable<TSource> enumerable,
            Func<TSource, TMax> selector, TMax defaultValue)
            => enumerable.Any()
                    ? enumerable.Select(selector).Max()
                    : defaultValue;

        public static TMax MinOrDefault<TSource, TMax>(this IEnumerable<TSource> enumerable,
            Func<TSource, TMax> selector, TMax defaultValue)
            => enumerable.Any()
                    ? enumerable.Select(selector).Min()
                    : defaultValue;

        /// <summary>
        /// Duplicate keys make ToDictionary throw ArgumentException.
        /// </summary>
        public static Dictionary<TKey, TValue> TupleToDictionary<TKey, TValue>(this IEnumerable<Tuple<TKey, TValue>> enumerable)
            => enumerable.ToDictionary(t => t.Item1, t => t.Item2);

        public static Dictionary<TKey, TValue> TupleToDictionary<TKey, TValue, T1, T2>(this IEnumerable<Tuple<T1, T2>> enumerable,
            Func<T1, TKey> keySelector, Func<T2, TValue> valueSelector)
            => enumerable.ToDictionary(t => keySelector(t.Item1), t => valueSelector(t.Item2));

        /// <summary>
        /// Splits the specified enumerable into multiple smaller collections of the specified count.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable">The enumerable.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> enumerable, int count)
        {
            // Items are pulled only as batches are requested. Five items with count 3 give [1,2,3]
            // and then [4,5]. A fresh list starts after each yield, so earlier batches stay
            // intact. With a count of zero or below the size never matches, so everything comes
            // out as one batch.
            using(var enumerator = enumerable.GetEnumerator())
            {
                var enumerableList = new List<T>();
                while (enumerator.MoveNext())
                {
                    enumerableList.Add(enumerator.Current);

                    if (enumerableList.Count == count)
                    {
                        yield return enumerableList;
                        enumerableList = new List<T>();
                    }
                }

                if (enumerableList.Any())
                {
                    yield return enumerableList;
                }
            }
        }

        public static void Enumerate<TIn>(this IEnumerable<TIn> enumerable, Action<IEnumerator<TIn>> action)
        {
            // The enumerator is disposed as soon as the action returns, so the action must not
            // keep it for later use.
            using(var enumerator = enumerable.GetEnumerator())
                action(enumerator);
        }

        public static TOut Enumerate<TIn, TOut>(this IEnumerable<TIn> enumerable, Func<IEnumerator<TIn>, TOut> action)
        {
            using (var enumerator = enumerable.GetEnumerator())
                return action(enumerator);
        }
    }
}
