/*
 * Keeps at most a fixed number of values by key in a Dictionary, creates missing values with a
 * supplied factory, and evicts the least recently used key when a new key needs room. A List of
 * keys records use order, oldest first. Get, Override and BulkOverride all go through UpdateCache,
 * which trims before inserting a new key and then moves the key to the end. Every public method
 * takes the same lock, on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Caching
{
    /// <summary>
    /// Least-Recently-Used cache
    /// </summary>
    /// <typeparam name="TKey">the type of the cache key</typeparam>
    /// <typeparam name="TValue">the type of the cache value</typeparam>
    public class LruCache<TKey, TValue>
    {
        #region Private Fields

        /// <summary>
        /// A collection holding the values of the cache with the key as the
        /// reference to those values
        /// </summary>
        private readonly Dictionary<TKey, TValue> _cache;
        /// <summary>
        /// The maximum number of items allowed in the cache
        /// </summary>
        private readonly int _maxItems;
        /// <summary>
        /// A list of keys. LRU keys are listed at the beginning of the 
        /// list, while recently used keys are listed at the end of the 
        /// list
        /// </summary>
        private readonly List<TKey> _lruList;
        /// <summary>
        /// The function used to create new values when the key does not
        /// exist in the cache
        /// </summary>
        private readonly Func<TKey, TValue> _valueCreateFunc;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LruCache{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="valueCreateFunc">The function that is called to retrieve a new value if an 
        /// existing one cannot be found in the cache.  Method is passed in the key and is expected 
        /// to return a valid value regardless of whether the requested value can be found or not.
        /// </param>
        /// <param name="maxItems"> The maximum item count of the cache.</param>
        /// <exception cref="System.ArgumentNullException">This is thrown if the
        /// valueCreateFunc is null</exception>
        /// <exception cref="System.ArgumentException">This is thrown if the maxItems is
        /// less than 1</exception>
        public LruCache(Func<TKey, TValue> valueCreateFunc, int maxItems)
        {
            if (valueCreateFunc == null)
            {
                throw new ArgumentNullException("valueCreateFunc");
            }
            if (maxItems < 1)
            {
                throw new ArgumentException("The max items must be greater than 0.");
            }
            _valueCreateFunc = valueCreateFunc;
            _maxItems = maxItems;

            // Both collections are presized to the capacity, the count that trimming keeps them
            // within.
            _cache = new Dictionary<TKey, TValue>(maxItems);
            _lruList = new List<TKey>(maxItems);
        }
        #endregion

        /// <summary>
        /// Get the value from the cache using the key supplied.
        /// If the cached does not contain the specified key a new one is created using the <seealso cref="_valueCreateFunc"/>.  
        /// This value retrieved is added to the cache and cache is trimmed if cache has reached capacility.
        /// </summary>
        /// <param name="key">An object containing identifying information specific to the value request.  This value is used as the key into the cache.</param>
        /// <returns>The cached value for the specified key if one exists, if not this method first attempts to retreive the value using the <see cref="_valueCreateFunc"/>.</returns>
        public TValue Get(TKey key)
        {
            // The lock is on the dictionary, so the factory runs while it is held and another Get
            // for any key waits for it.
            lock (_cache)
            {
                bool newValue = false;
                TValue value;
                if (!InternalTryGetValueFromCache(key, out value))
                {
                    // If the factory throws, nothing has been written and the cache is unchanged.
                    value = _valueCreateFunc(key);
                    newValue = true;
                }
                // A hit also counts as a use, moving the key to the most recently used end.
                UpdateCache(key, value, newValue);
                return value;
            }
        }
        /// <summary>
        /// Forces the cache to be updated with the key value pair supplied in the method parameters.
        /// If the key was already located in the cache the value previously mapped to the specified key with 
        /// be replaced with the value supplied.  If the key was not located in the cache the cache will be trimmed
        /// if the cache has reached it's capacity.
        /// </summary>
        /// <param name="key">An object containing identifying information specific to the value request.  This value is used as the key into the cache.</param>
        /// <param name="value">the value that should be cached using the key provided.</param>
        public void Override(TKey key, TValue value)
        {
            // A key already present is replaced in place and promoted; a new key may first evict
            // the oldest entry.
            lock (_cache)
            {
                UpdateCache(key, value, !_cache.ContainsKey(key));
            }
        }
        /// <summary>
        /// Removes (evicts) a key and its value from the cache.
        /// </summary>
        /// <param name="key">An object containing identifying information specific to the value request.  This value is used as the key into the cache.</param>
        public void Invalidate(TKey key)
        {
            // Removing a key that is not cached changes neither collection.
            lock (_cache)
            {
                RemoveKeyFromCache(key);
            }
        }
        /// <summary>
        /// Removes (evicts) based on a use defined predicate a key 
        /// and its value from the cache.
        /// </summary>
        /// <param name="keyPredicate">A predicate that when match to a key in the cache will cause that key and its value to be evicted from the cache.</param>
        public void Invalidate(Func<TKey, bool> keyPredicate)
        {
            // Matching keys are copied to a list before removal because changing a Dictionary
            // while enumerating its Keys makes the enumerator throw.
            lock (_cache)
            {
                var matchingKeys = _cache.Keys.Where(keyPredicate).ToList();
                foreach (var key in matchingKeys)
                {
                    RemoveKeyFromCache(key);
                }
            }
        }
        /// <summary>
        /// Removes (evicts) all keys and values from the cache.
        /// </summary>
        public void InvalidateAll()
        {
            lock (_cache)
            {
                _cache.Clear();
                _lruList.Clear();
            }
        }
        /// <summary>
        /// Attempts to retreive a cached value for a specificed key from the lru cache.
        /// </summary>
        /// <param name="key">An object containing identifying information specific to the value request.  This value is used as the key into the cache.</param>
        /// <param name="value">If found, this is where the cached value is placed.  If not found this value with be set to the default value of the TVALUE type as specified by the <see langword="default" /> keyword.</param>
        /// <returns>true if a cached value was found for the specified key, false otherwise.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // This lookup does not promote the key, so it does not protect an entry from eviction.
            lock (_cache)
            {
                return InternalTryGetValueFromCache(key, out value);
            }
        }


        /// <summary>
        /// Internals the try get value from cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private bool InternalTryGetValueFromCache(TKey key, out TValue value)
        {
            if (_cache.ContainsKey(key))
            {
                value = _cache[key];
                return true;
            }
            else
            {
                // On a miss the out value is the type's default, such as null or 0.
                value = default(TValue);
                return false;
            }
        }
        /// <summary>
        /// Promotes the key.
        /// </summary>
        /// <param name="key">The key.</param>
        private void PromoteKey(TKey key)
        {
            // List.Remove scans from the oldest end, so promotion takes time in proportion to the
            // number of keys; Add puts the key at the most recently used end.
            _lruList.Remove(key);
            _lruList.Add(key);
        }
        /// <summary>
        /// Removes the key from cache.
        /// </summary>
        /// <param name="key">The key.</param>
        private void RemoveKeyFromCache(TKey key)
        {
            _cache.Remove(key);
            _lruList.Remove(key);
        }
        /// <summary>
        /// Trims the cache if needed.
        /// </summary>
        private void TrimCacheIfNeeded()
        {
            // Trimming happens before the new key is added, so entries are removed until the count
            // drops below the capacity. With a capacity of 2 holding a, b, adding c evicts a and
            // leaves b, c.
            while (_cache.Count >= _maxItems && _lruList.Count > 0)
            {
                TKey lruKey = _lruList[0];
                RemoveKeyFromCache(lruKey);

            }
        }
        /// <summary>
        /// Updates the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        private void UpdateCache(TKey key, TValue value, bool newValue)
        {
            if (newValue)
            {
                TrimCacheIfNeeded();
                // Dictionary.Add throws on a duplicate key, but the caller has just found this key
                // absent.
                _cache.Add(key, value);
            }
            else
            {
                // An existing key keeps its entry, so no trim is needed.
                _cache[key] = value;
            }
            PromoteKey(key);
        }
        /// <summary>
        /// Override the cached values with a bulk delta update.
        /// </summary>
        /// <param name="keys">An enumerable of keys who's current cached values should be updated through the valueFunc.</param>
        /// <param name="valueFunc">A function that when passed in a key will provide a new value that should be mapped to that key</param>
        public void BulkOverride(IEnumerable<TKey> keys, Func<TKey, TValue> valueFunc)
        {
            // Each key is handled like an Override with a value from valueFunc; if valueFunc
            // throws, keys earlier in the sequence stay updated.
            lock (_cache)
            {
                foreach (var key in keys)
                {
                    // With more new keys than the capacity, later keys evict earlier ones from the
                    // same batch. For example, a, b, c with a capacity of 2 leaves only b and c.
                    UpdateCache(key, valueFunc(key), !_cache.ContainsKey(key));
                }
            }
        }
    }
}
