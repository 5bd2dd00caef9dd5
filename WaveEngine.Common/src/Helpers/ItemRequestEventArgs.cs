using System;
using System.Collections.Generic;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Result of a request for the purchasable items.
    /// </summary>
    public class ItemRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemRequestEventArgs"/> class.
        /// </summary>
        /// <param name="error">if set to <c>true</c> the request failed.</param>
        /// <param name="items">The items.</param>
        public ItemRequestEventArgs(bool error, List<PurchasableItem> items)
        {
            this.Error = error;
            this.Items = items;
        }

        /// <summary>
        /// Gets a value indicating whether the request failed.
        /// </summary>
        public bool Error { get; private set; }

        /// <summary>
        /// Gets the items.
        /// </summary>
        public List<PurchasableItem> Items { get; private set; }
    }
}
