/*
 * Dictionary helpers that check ContainsKey before Add or Remove, so callers get no exception for
 * a key that is present or missing.
 */
namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Replaces any existing entry, giving the same end state as the indexer setter.
        /// </summary>
        public static void Override<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                dictionary.Remove(key);

            dictionary.Add(key, value);
        }

        /// <summary>
        /// Returns false and leaves the stored value untouched when the key is already present.
        /// </summary>
        public static bool TryAdd<TKey,TValue>(this Dictionary<TKey,TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                return false;

            dictionary.Add(key,value);

            return true;
        }


        public static bool TryRemove<TKey,TValue>(this Dictionary<TKey,TValue> dictionary, TKey key)
        {
            if (!dictionary.ContainsKey(key))
                return false;

            dictionary.Remove(key);

            return true;
        }


    }
}
