namespace WaveEngine.Framework.Graphics
{
    using System.Collections.Generic;

    /// <summary>
    /// A dictionary that records whether its content changed since it was last checked.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class CheckDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The inner dictionary.
        /// </summary>
        private Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Whether the content changed since the last check.
        /// </summary>
        private bool changed;

        /// <summary>
        /// Gets a value indicating whether the content changed since the last time this was
        /// read. Reading it clears the mark.
        /// </summary>
        public bool Changed
        {
            get
            {
                bool result = this.changed;
                this.changed = false;
                return result;
            }
        }

        /// <inheritdoc />
        public ICollection<TKey> Keys
        {
            get { return this.dictionary.Keys; }
        }

        /// <inheritdoc />
        public ICollection<TValue> Values
        {
            get { return this.dictionary.Values; }
        }

        /// <inheritdoc />
        public int Count
        {
            get { return this.dictionary.Count; }
        }

        /// <inheritdoc />
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <inheritdoc />
        public TValue this[TKey key]
        {
            get
            {
                return this.dictionary[key];
            }

            set
            {
                this.dictionary[key] = value;
                this.changed = true;
            }
        }

        /// <inheritdoc />
        public void Add(TKey key, TValue value)
        {
            this.dictionary.Add(key, value);
            this.changed = true;
        }

        /// <inheritdoc />
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <inheritdoc />
        public bool Remove(TKey key)
        {
            bool removed = this.dictionary.Remove(key);
            this.changed |= removed;
            return removed;
        }

        /// <inheritdoc />
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            bool removed = ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Remove(item);
            this.changed |= removed;
            return removed;
        }

        /// <inheritdoc />
        public void Clear()
        {
            this.dictionary.Clear();
            this.changed = true;
        }

        /// <inheritdoc />
        public bool ContainsKey(TKey key)
        {
            return this.dictionary.ContainsKey(key);
        }

        /// <inheritdoc />
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Contains(item);
        }

        /// <inheritdoc />
        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.dictionary.TryGetValue(key, out value);
        }

        /// <inheritdoc />
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).CopyTo(array, arrayIndex);
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.dictionary.GetEnumerator();
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.dictionary.GetEnumerator();
        }
    }
}
