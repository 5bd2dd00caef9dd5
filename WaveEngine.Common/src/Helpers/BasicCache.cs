using System;
using System.Collections.Generic;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Basic Cache Class 
    /// </summary>
    public class BasicCache<T,K>
    {
        /// <summary>
        /// itemsToRemove is reused across Check calls to collect expired keys, because a Dictionary
        /// cannot be modified while it is enumerated.
        /// </summary>
        Dictionary<T, BasicCacheItem<K>> items = null;
        List<T> itemsToRemove = null;
        
        /// <summary>
        /// Method invoked to create missing instances.
        /// </summary>
        /// <param name="key">The search key.</param>
        public delegate K NewItemInstanceDelegate(T key);

        /// <summary>
        /// New Instance Handler.
        /// </summary>
        public NewItemInstanceDelegate NewInstanceHandle;

        /// <summary>
        /// Gets or sets the expiration interval.
        /// </summary>
        /// <returns>The expiration interval.</returns>
        public TimeSpan ExpirationTime { get; set; }

        /// <summary>
        /// Create a Cache with 4 secs of expiration.
        /// </summary>
        public BasicCache()
        {
            items = new Dictionary<T, BasicCacheItem<K>>();
            itemsToRemove = new List<T>();
            this.ExpirationTime = TimeSpan.FromSeconds(4);
        }

        /// <summary>
        /// Gets cached item or create a one.
        /// </summary>
        /// <param name="key">The search key.</param>
        /// <returns>A instance of cached item .</returns>
        public K GetItem(T key)
        {
            BasicCacheItem<K> item = null;
            // A missing key with no NewInstanceHandle returns default(K) and caches nothing.
            this.items.TryGetValue(key, out item);

            // Tests the wrapper, not the value, so a cached null or default value still counts as
            // present and is not recreated.
            if (item == null && this.NewInstanceHandle != null)
            {
                item = new BasicCacheItem<K>
                {
                    Value = this.NewInstanceHandle(key)
                };

                this.items.Add(key, item);
            }

            if( item != null)
            {
                // Every read pushes expiration forward, so items expire only after ExpirationTime
                // without access.
                item.Expiration = DateTime.UtcNow + this.ExpirationTime;

                return item.Value;
            }

            return default(K);
        }

        /// <summary>
        /// Adds an item if it does not exist.
        /// </summary>
        /// <param name="key">The search key.</param>
        /// <param name="item">The item to add.</param>
        public void AddItem(T key, K item)
        {            
            BasicCacheItem<K> cacheItem;
            this.items.TryGetValue(key, out cacheItem);
            // An existing key keeps its current value and the new item is ignored.
            if (cacheItem == null)
            {
                // Expiration stays at DateTime.MinValue, so the next Check removes this item
                // unless GetItem reads it first.
                cacheItem = new BasicCacheItem<K>
                {
                    Value = item
                };

                this.items.Add(key, cacheItem);
            }
        }

        /// <summary>
        /// Check for expired items.
        /// </summary>
        public void Check()
        {
            // UTC matches the clock used when expiration is stamped.
            DateTime now = DateTime.UtcNow;
            if (this.items.Count == 0)
            {
                return;
            }

            foreach(KeyValuePair<T, BasicCacheItem<K>> itemPair in this.items)
            {
                if (itemPair.Value.Expiration < now)
                {
                    this.itemsToRemove.Add(itemPair.Key);
                }
            }

            if (this.itemsToRemove.Count > 0)
            {
                foreach (T key in this.itemsToRemove)
                {
                    this.items.Remove(key);
                }

                this.itemsToRemove.Clear();
            }
        }

        /// <summary>
        /// Stores an basic item with expiration. 
        /// </summary>       
        private class BasicCacheItem<S>
        {
            /// <summary>
            /// Item Value.
            /// </summary>
            public S Value;

            /// <summary>
            /// Item expiration.
            /// </summary>
            public DateTime Expiration;
        }
    }
}
