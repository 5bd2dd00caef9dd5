using System.Collections.Generic;

namespace WaveEditor.Core.Helpers
{
    /// <summary>
    /// Represents a special iterable last-in-first-out (LIFO) stack for undo/redo
    /// </summary>
    /// <typeparam name="T">Type of items.</typeparam>
    public class CustomStack<T>
    {
        /// <summary>
        /// Add an item to the end of the collection
        /// </summary>
        /// <param name="item">Adds an item.</param>
        public void Push(T item)
        {
            // Adds at the end of the list, so the end of the list is the top of the stack.
            this.items.Add(item);
        }

        /// <summary>
        /// Gets the item count.
        /// </summary>
        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        /// <summary>
        /// Removes all collection items.
        /// </summary>
        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Returns the last item from the list (LIFO)
        /// </summary>
        public T Pop()
        {
            // Returned when the stack is empty, so callers get null or zero instead of an
            // exception.
            T res = default(T);
            if (this.items.Count > 0)
            {
                T item = this.items[this.items.Count - 1];
                // Removing from the end of the list avoids shifting the other items.
                this.items.RemoveAt(this.items.Count - 1);
                return item;
            }

            return res;
        }

        /// <summary>
        /// Remove item at the specific location
        /// </summary>
        /// <param name="itemAtPosition">Item position.</param>
        public void Remove(int itemAtPosition)
        {
            // An empty stack is skipped quietly; an out-of-range position on a non-empty stack
            // still throws.
            if (this.items.Count > 0)
            {
                this.items.RemoveAt(itemAtPosition);
            }
        }

        /// <summary>
        /// Remove the last item (the oldest) and return the object
        /// </summary>
        /// <returns>Returns the erased object.</returns>
        public T RemoveOldest()
        {
            // Index 0 holds the first item pushed; on an empty stack this indexer throws before
            // Remove can skip anything.
            T res = this.items[0];
            this.Remove(0);
            return res;
        }

        /// <summary>
        /// Items collection.
        /// </summary>
        private List<T> items = new List<T>();
    }
}
