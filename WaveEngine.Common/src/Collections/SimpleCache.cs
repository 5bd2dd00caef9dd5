using System;
using System.Collections.Generic;

namespace WaveEngine.Common.Collections
{
    /// <summary>
    /// Simple key-value entries cache.
    /// </summary>
    /// <typeparam name="TKey">Type of the Keys</typeparam>
    /// <typeparam name="KValue">Type of the Values</typeparam>
    public class SimpleCache<TKey, KValue>
    {
        /// <summary>
        /// Default lifetime. An entry not touched for more than 10 CheckConsistency calls is
        /// removed.
        /// </summary>
        private static readonly long DefaultExpiration = 10;

        private readonly Dictionary<TKey, CacheEntry<KValue>> entries;
        private readonly List<TKey> elementsToRemove;

        private long expiration;
        private long currentIteration;

        /// <summary>
        /// Gets or sets the expiration time (in iterations).
        /// </summary>
        public long Expiration
        {
            get
            {
                return this.expiration;
            }

            set
            {
                // There is no range check. With 0, an entry survives only if it was touched since
                // the previous CheckConsistency call.
                this.expiration = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleCache{TKey, KValue}"/> class.
        /// </summary>
        public SimpleCache()
        {
            this.expiration = DefaultExpiration;
            this.entries = new Dictionary<TKey, CacheEntry<KValue>>();
            this.elementsToRemove = new List<TKey>();
        }

        /// <summary>
        /// Gets a instance associated to the specified key if there otherwise creates a new one and outputs it.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="createFunction">The create instance function.</param>
        /// <returns>The value class instance.</returns>
        public KValue GetOrAdd(TKey key, Func<TKey, KValue> createFunction = null)
        {
            // A null result from createFunction is never stored, so a later call with the same key
            // tries to create the value again.
            if (!this.entries.TryGetValue(key, out CacheEntry<KValue> value))
            {
                if (createFunction != null)
                {
                    KValue newValue = createFunction(key);
                    if (newValue != null)
                    {
                        value = new CacheEntry<KValue>() { Value = newValue };
                        this.entries.Add(key, value);
                    }
                    else
                    {
                        return default(KValue);
                    }
                }
                else
                {
                    return default(KValue);
                }
            }

            // CacheEntry is a class, so stamping the reference from TryGetValue updates the stored
            // entry. The stamp keeps the entry alive for Expiration more cycles.
            value.LastIteration = this.currentIteration;
            return value.Value;
        }

        /// <summary>
        /// Gets a instance associated to the specified key if there otherwise creates a new one and outputs it.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="context">The context.</param>
        /// <param name="createFunction">The create instance function.</param>
        /// <returns>The value class instance.</returns>
        /// <typeparam name="TContext">Type of the context</typeparam>
        public KValue GetOrAdd<TContext>(TKey key, TContext context, Func<TKey, TContext, KValue> createFunction = null)
        {
            if (!this.entries.TryGetValue(key, out CacheEntry<KValue> value))
            {
                if (createFunction != null)
                {
                    KValue newValue = createFunction(key, context);
                    if (newValue != null)
                    {
                        value = new CacheEntry<KValue>() { Value = newValue };
                        this.entries.Add(key, value);
                    }
                    else
                    {
                        return default(KValue);
                    }
                }
                else
                {
                    return default(KValue);
                }
            }

            value.LastIteration = this.currentIteration;
            return value.Value;
        }

        /// <summary>
        /// Updates the instance associated to the specified key if there otherwise creates a new one and outputs it.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="createFunction">The create instance function.</param>
        /// <returns>The value class instance.</returns>
        public KValue UpdateOrAdd(TKey key, Func<KValue> createFunction = null)
        {
            if (!this.entries.TryGetValue(key, out CacheEntry<KValue> value))
            {
                if (createFunction != null)
                {
                    KValue newValue = createFunction();
                    if (newValue != null)
                    {
                        value = new CacheEntry<KValue> { Value = newValue };
                        this.entries.Add(key, value);
                    }
                    else
                    {
                        return default(KValue);
                    }
                }
                else
                {
                    return default(KValue);
                }
            }
            else
            {
                // Without a create function, an existing entry keeps its value and is only
                // refreshed. A null result leaves the old value in place but returns default and
                // does not refresh it.
                if (createFunction != null)
                {
                    KValue newValue = createFunction();
                    if (newValue != null)
                    {
                        value.Value = newValue;
                    }
                    else
                    {
                        return default(KValue);
                    }
                }
            }

            value.LastIteration = this.currentIteration;
            return value.Value;
        }

        /// <summary>
        /// Check the cache consistency.
        /// </summary>
        /// <param name="itemRemovedFunc">Function to execute on any removed item.</param>
        public void CheckConsistency(Action<TKey> itemRemovedFunc = null)
        {
            // Example: currentIteration 15, expiration 10 gives minIteration 5. An entry last
            // touched at 4 is removed; one touched at 5 is kept.
            long minIteration = this.currentIteration - this.expiration;

            foreach (var item in this.entries)
            {
                if (item.Value.LastIteration < minIteration)
                {
                    // Keys are collected first because removing from a Dictionary while
                    // enumerating it throws.
                    this.elementsToRemove.Add(item.Key);
                }
            }

            if (this.elementsToRemove.Count > 0)
            {
                for (int i = 0; i < this.elementsToRemove.Count; i++)
                {
                    TKey key = this.elementsToRemove[i];
                    this.entries.Remove(key);

                    // A callback takes over cleanup. Without one, only a key that implements
                    // IDisposable is disposed.
                    if (itemRemovedFunc != null)
                    {
                        itemRemovedFunc(key);
                    }
                    else if (key is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }

                // The list is reused across calls, so a sweep does not allocate.
                this.elementsToRemove.Clear();
            }

            // The counter advances after the sweep. An entry stamped n is removed by the check
            // that runs when currentIteration reaches n + Expiration + 1.
            this.currentIteration++;
        }

        private class CacheEntry<T>
        {
            public long LastIteration;
            public T Value;
        }
    }
}
