namespace WaveEngine.Adapter.Guide
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common.Guide;
    using WaveEngine.Common.Helpers;

    /// <summary>
    /// In-App purchases manager
    /// </summary>
    public class InAppPurchases : IInAppPurchases, IDisposable
    {
        private List<string> purchasableIDs;

        private bool disposed;

        /// <summary>
        /// Occurs when [item request completed].
        /// </summary>
        public event EventHandler<ItemRequestEventArgs> ItemRequestCompleted;

        /// <summary>
        /// Occurs when [item purchase completed].
        /// </summary>
        public event EventHandler<ItemPurchaseEventArgs> ItemPurchaseCompleted;

        /// <summary>
        /// Gets the purchasable ids.
        /// </summary>
        /// <value>
        /// The purchasable ids.
        /// </value>
        public List<string> PurchasableIDs
        {
            get { return this.purchasableIDs; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can purchase.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can purchase; otherwise, <c>false</c>.
        /// </value>
        public bool CanPurchase
        {
            // Always false, yet ProcessPurchase still reports every purchase as successful.
            get { return false; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InAppPurchases"/> class.
        /// </summary>
        public InAppPurchases()
        {
            this.purchasableIDs = new List<string>();
        }

        /// <summary>
        /// Adds the purchasable ids.
        /// </summary>
        /// <param name="ids">The ids.</param>
        public void AddPurchasableIDs(List<string> ids)
        {
            // Ids are appended as given, so duplicates are kept; a null list makes AddRange throw.
            this.purchasableIDs.AddRange(ids);
        }

        /// <summary>
        /// Initializes the store.
        /// </summary>
        /// <param name="debugMode">if set to <c>true</c> [debug mode].</param>
        public void InitializeStore(bool debugMode)
        {
        }

        /// <summary>
        /// Processes the purchase.
        /// </summary>
        /// <param name="id">The id.</param>
        public void ProcessPurchase(string id)
        {
            // Any id, listed or not, is reported as bought at once. With no subscriber the call
            // does nothing.
            if (this.ItemPurchaseCompleted != null)
            {
                this.ItemPurchaseCompleted(null, new ItemPurchaseEventArgs(id, true));
            }
        }

        /// <summary>
        /// Requests the items data.
        /// </summary>
        public void RequestItemsData()
        {
            var list = new List<PurchasableItem>();

            // An empty id list still raises the event, with an empty item list.
            for (int i = 0; i < this.purchasableIDs.Count; i++)
            {
                // Details are made up from the id's position. The third id (i = 2) gets
                // "Description 2", "Price 2" and "2 $".
                list.Add(new PurchasableItem(this.purchasableIDs[i], "Description " + i, "Price " + i, i + " $"));
            }

            if (this.ItemRequestCompleted != null)
            {
                this.ItemRequestCompleted(null, new ItemRequestEventArgs(false, list));
            }
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the first call with disposing set changes state; nothing else is released.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposed = true;
                }
            }
        }
    }
}
