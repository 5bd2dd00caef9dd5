using System;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Result of an item purchase.
    /// </summary>
    public class ItemPurchaseEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPurchaseEventArgs"/> class.
        /// </summary>
        /// <param name="id">The product identifier.</param>
        /// <param name="success">if set to <c>true</c> the item was bought.</param>
        public ItemPurchaseEventArgs(string id, bool success)
        {
            this.Id = id;
            this.Success = success;
        }

        /// <summary>
        /// Gets the product identifier.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the item was bought.
        /// </summary>
        public bool Success { get; private set; }
    }
}
