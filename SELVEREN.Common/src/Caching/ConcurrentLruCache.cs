/*
 * Keeps at most a fixed number of values by key, creates missing ones with a supplied factory, and
 * evicts the key used longest ago when a new key needs room. A ConcurrentDictionary holds the
 * values and a List records use order, oldest first. Every public method takes the one lock so the
 * two stay in step, and the private helpers assume that lock is held. Get, Override and
 * BulkOverride all pass through UpdateCache, which trims before inserting a new key and then moves
 * the key to the end of the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Caching
{
    /// <summary>
    /// Least-Recently-Used cache adapter
    /// </summary>
    /// <typeparam name="TKey">the type of the cache key</typeparam>
    /// <typeparam name="TValue">the type of the cache value</typeparam>
    public class ConcurrentLruCache<TKey, TValue>
    {
        #region Private Fields

        /// <summary>
        /// A collection holding the values of the cache with the key as the
        /// reference to those values
        /// </summary>
        private readonly ConcurrentDictionary<TKey, TValue> _cache =
            new ConcurrentDictionary<TKey, TValue>();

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

        /// <summary>
        /// An object used to lock around cache operations
        /// </summary>
        private readonly object _cacheLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentLruCache{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="valueCreateFunc">The function that is called to retreive a new value if an existing one cannot be found in the cache.  Method is passed in the key and is expected to return a valid value regardless of whether the requested value can be found or not.</param>
        /// <param name="maxItems"> The maximum item c ount of the cache.</param>
        public ConcurrentLruCache(Func<TKey, TValue> valueCreateFunc, int maxItems)
        {
            if (valueCreateFunc == null)
            {
                throw new System.ArgumentNullException("valueCreateFunc");
            }

            // A capacity of at least one is needed because trimming removes entries until there is
            // room for one more.
            if (maxItems < 1)
            {
                throw new System.ArgumentException("The max items must be greater than 0.");
            }

            _valueCreateFunc = valueCreateFunc;
            _maxItems = maxItems;

            // The list is sized to the capacity, since it holds one entry per cached key.
            _lruList = new List<TKey>(maxItems);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the value from the cache using the key supplied.
        /// If the cached does not contain the specified key a new one is created using the <seealso cref="_valueCreateFunc"/>.  
        /// This value retrieved is added to the cache and cache is trimmed if cache has reached capacility.
        /// </summary>
        /// <param name="key">An object containing identifying information specific to the value request.  This value is used as the key into the cache.</param>
        /// <returns>The cached value for the specified key if one exists, if not this method first attempts to retreive the value using the <see cref="_valueCreateFunc"/>.</returns>
        public TValue Get(TKey key)
        {
            // The factory runs while the lock is held, so a slow factory holds up every other
            // caller. An exception from it leaves the cache unchanged because nothing is written
            // before UpdateCache.
            lock (_cacheLock)
            {
                var newValue = false;
                TValue value;
                if (!InternalTryGetValueFromCache(key, out value))
                {
                    value = _valueCreateFunc(key);
                    newValue = true;
                }
                // Hits and misses both count as a use, so a hit also moves the key to the most
                // recently used end.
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
            lock (_cacheLock)
            {
                // Override counts as a use as well. An existing key is replaced in place and
                // promoted, while a new key may first evict the oldest one.
                UpdateCache(key, value, !_cache.ContainsKey(key));
            }
        }

        /// <summary>
        /// Removes (evicts) a key and its value from the cache.
        /// </summary>
        /// <param name="key">An object containing identifying information specific to the value request.  This value is used as the key into the cache.</param>
        public void Invalidate(TKey key)
        {
            lock (_cacheLock)
            {
                RemoveKeyFromCache(key);
            }
        }

        /// <summary>
        /// Removes (evicts) based on a use defined predicate a key and its value from the cache.
        /// </summary>
        /// <param name="keyPredicate">A predicate that when match to a key in the cache will cause that key and its value to be evicted from the cache.</param>
        public void Invalidate(Func<TKey, bool> keyPredicate)
        {
            lock (_cacheLock)
            {
                // The predicate runs inside the lock once per cached key, and all matches are
                // collected before any is removed.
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
            // Both stores are cleared under the lock so no caller sees values without their
            // use-order entries.
            lock (_cacheLock)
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
            lock (_cacheLock)
            {
                // Unlike Get, this lookup does not promote the key, so frequent TryGetValue calls
                // do not protect an entry from eviction.
                return InternalTryGetValueFromCache(key, out value);
            }
        }

        #endregion


        #region Private Methods
        /// <summary>
        /// Internals the try get value from cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private bool InternalTryGetValueFromCache(TKey key, out TValue value)
        {
            // ContainsKey followed by the indexer is two lookups, which agree only because every
            // caller holds the lock.
            if (_cache.ContainsKey(key))
            {
                value = _cache[key];
                return true;
            }
            else
            {
                // On a miss the out value is the type's default, such as null for reference types
                // or 0 for int.
                value = default(TValue);
            }
            return false;
        }
        /// <summary>
        /// Promotes the key.
        /// </summary>
        /// <param name="key">The key.</param>
        private void PromoteKey(TKey key)
        {
            // Remove scans the list from the oldest end, so promotion takes time in proportion to
            // the number of cached keys; Add then makes the key the most recently used.
            _lruList.Remove(key);
            _lruList.Add(key);
        }
        /// <summary>
        /// Removes the key from cache.
        /// </summary>
        /// <param name="key">The key.</param>
        private void RemoveKeyFromCache(TKey key)
        {
            TValue removedValue;
            // TryRemove returns false for an absent key, so invalidating a key that is not cached
            // changes nothing.
            _cache.TryRemove(key, out removedValue);
            _lruList.Remove(key);
        }
        /// <summary>
        /// Trims the cache if needed.
        /// </summary>
        private void TrimCacheIfNeeded()
        {
            // Trimming runs before the insert, so it removes entries until the count is below the
            // capacity. With a capacity of 3 holding a, b, c, adding d evicts a and leaves b, c,
            // d. The list count check stops the loop if the list is empty.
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
        /// <param name="newValue">if set to <see langword="true" /> [new value].</param>
        private void UpdateCache(TKey key, TValue value, bool newValue)
        {
            if (newValue)
            {
                TrimCacheIfNeeded();
                // TryAdd does not meet the key here, because the key was just found absent under
                // the lock.
                _cache.TryAdd(key, value);
            }
            else
            {
                // An existing key keeps its slot, so no trimming is needed.
                _cache[key] = value;
            }
            // Every update ends by moving the key to the end of the use order, including a new key
            // that was just added.
            PromoteKey(key);
        }

        /// <summary>
        /// Override the cached values with a bulk delta update.
        /// </summary>
        /// <param name="keys">An enumerable of keys who's current cached values should be updated through the valueFunc.</param>
        /// <param name="valueFunc">A function that when passed in a key will provide a new value that should be mapped to that key</param>
        public void BulkOverride(IEnumerable<TKey> keys, Func<TKey, TValue> valueFunc)
        {
            // All keys are updated under one lock, and valueFunc runs for each key inside it. If
            // valueFunc throws, the keys before the failing one stay updated.
            lock (_cacheLock)
            {
                foreach (var key in keys)
                {
                    UpdateCache(key, valueFunc(key), !_cache.ContainsKey(key));
                }
            }
        }
        #endregion
    }
}
