/*
 * Wraps the platform adapter's in-app purchase store as an engine service. Initialize hooks the
 * adapter's two completion events and then starts the store with the debug flag given to the
 * constructor. Item data requests and purchases go straight to the adapter, and its completions
 * are raised again on this service's own events with a null sender.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;

namespace WaveEngine.Framework.Services
{
    public class InAppPurchases: Service
    {
        #region Properties
        /// <summary>
        /// Raised from the adapter's item request completion, with the adapter's event arguments
        /// passed on unchanged.
        /// </summary>
        public event EventHandler<ItemRequestEventArgs> ItemRequestCompleted;

        public event EventHandler<ItemPurchaseEventArgs> ItemPurchaseCompleted;

        public bool CanPurchase
        {
            get { return false; }
        }

        private readonly IAdapter adapter;

        private bool debugMode;

        /// <summary>
        /// The getter returns the adapter's own list, and the setter hands the given IDs to
        /// AddPurchasableIDs on the adapter rather than assigning the list.
        /// </summary>
        public List<string> PurchasableIDs
        {
            get
            {
                return adapter.InAppPurchases.PurchasableIDs;
            }
            set 
            {
                adapter.InAppPurchases.AddPurchasableIDs(value);
            }
        }
        #endregion

        #region Constructors
        public InAppPurchases(IAdapter adapter, bool debug)
        {
            this.adapter = adapter;
            debugMode = debug;
        }
        protected override void Initialize()
        {
            // Handlers are attached before InitializeStore, so they are in place for any
            // completion the store reports from that call on.
            adapter.InAppPurchases.ItemRequestCompleted += InAppPurchases_ItemRequestCompleted;
            adapter.InAppPurchases.ItemPurchaseCompleted += InAppPurchases_ItemPurchaseCompleted;

            adapter.InAppPurchases.InitializeStore(debugMode);
        }
        #endregion

        #region Public methods
        public void RequestItemsData()
        {
            adapter.InAppPurchases.RequestItemsData();
        }

        public void PurchaseItem(string itemID)
        {
            adapter.InAppPurchases.ProcessPurchase(itemID);
        }

        #endregion


        #region Event Handlers
        private void InAppPurchases_ItemRequestCompleted(object sender, ItemRequestEventArgs e)
        {
            if (ItemRequestCompleted != null)
                ItemRequestCompleted(null, e);
        }

        void InAppPurchases_ItemPurchaseCompleted(object sender, ItemPurchaseEventArgs e)
        {
            if (ItemPurchaseCompleted != null)
                ItemPurchaseCompleted(null, e);
        }
        #endregion

    }
}
