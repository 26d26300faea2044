/*
 * Lookup helpers for Dictionary and IReadOnlyDictionary that return null instead of throwing on a
 * missing key, plus a get-or-add helper. GetValueOrNull serves reference values and
 * GetValueAsNullable value-type values; they need two names because C# cannot overload methods on
 * generic constraints alone. When called on a Dictionary, the Dictionary overloads win over the
 * read-only ones because their parameter type matches exactly.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.Common
{
    public static class DictionaryExtensions
    {
        /// <summary>
        ///     <para>
        ///         Retrieves the value associated to the supplied key, or null if they key does not exist.
        ///     </para>
        ///     <para>
        ///         Use this method when the value is a non-value type and the key doesn't necessarily
        ///         exist.
        ///     </para>
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TValue GetValueOrNull<TKey,TValue>(this Dictionary<TKey,TValue> dict, 
            TKey key) where TValue : class
        {
            // Checks ContainsKey and then indexes, hashing the key twice. A key stored with a null
            // value also returns null, so the two cases look the same to the caller.
            if (!dict.ContainsKey(key))
                return default(TValue);

            return dict[key];
        }

        /// <summary>
        ///     <para>
        ///         Retrieves the value associated to the supplied key, or null if they key does not exist.
        ///     </para>
        ///     <para>
        ///         Use this method when the value is a value type and the key doesn't necessarily
        ///         exist.
        ///     </para>
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TValue? GetValueAsNullable<TKey,TValue>(this Dictionary<TKey,TValue> dict, 
            TKey key)
            where TValue : struct
        {
            // default(TValue?) is null, so a missing key stays distinct from a stored zero. For an
            // int map holding 0 under "a", key "a" gives 0 and key "b" gives null.
            if (!dict.ContainsKey(key))
                return default(TValue?);

            // The stored TValue converts implicitly to TValue? here.
            return dict[key];
        }

        /// <summary>
        ///     <para>
        ///         Retrieves the value associated to the supplied key, or null if they key does not exist.
        ///     </para>
        ///     <para>
        ///         Use this method when the value is a non-value type and the key doesn't necessarily
        ///         exist.
        ///     </para>
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TValue GetValueOrNull<TKey,TValue>(this IReadOnlyDictionary<TKey,TValue> dict, 
            TKey key) where TValue : class
        {
            // Same two-step lookup as the Dictionary version, done through the read-only
            // interface.
            if (!dict.ContainsKey(key))
                return default(TValue);

            return dict[key];
        }

        /// <summary>
        ///     <para>
        ///         Retrieves the value associated to the supplied key, or null if they key does not exist.
        ///     </para>
        ///     <para>
        ///         Use this method when the value is a value type and the key doesn't necessarily
        ///         exist.
        ///     </para>
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TValue? GetValueAsNullable<TKey,TValue>(this IReadOnlyDictionary<TKey,TValue> dict, 
            TKey key)
            where TValue : struct
        {
            if (!dict.ContainsKey(key))
                return default(TValue?);

            return dict[key];
        }

        /// <summary>
        /// The factory runs only for a missing key, and its result, even null, is stored before
        /// being returned. A factory that throws leaves the dictionary unchanged. For example, two
        /// calls with key "a" and () =&gt; new List&lt;int&gt;() return the same list.
        /// </summary>
        public static TValue GetOrCreateValue<TKey,TValue>(this Dictionary<TKey,TValue> dict, TKey key,
            Func<TValue> createDefault)
        {
            if (dict.ContainsKey(key))
                return dict[key];
            
            var val = createDefault();

            dict.Add(key, val);

            return val;
        }
    }
}
