/*
 * Simulates an in-app store on a platform that has none. With SimulationMode on,
 * RequestProductsAsync fills a shared product list with two sample products,
 * RequestProductPurchaseAsync confirms a purchase through a message box, and the other calls set
 * flags or return a fixed receipt; with it off, each request throws. Only RequestProductsAsync
 * fills the list, so purchases and consumable reports find no product until it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Common.Guide;

namespace WaveEngine.Adapter.Guide
{
    public class InAppPurchase : Common.Guide.IInAppPurchase
    {
        /// <summary>
        /// Holds the same Product objects that are handed to callers, so marking one Purchased
        /// shows up in a list a caller already holds.
        /// </summary>
        private List<Product> products;

        public bool SimulationMode { get; set; }

        public InAppPurchase()
        {
            this.products = new List<Product>();
            this.SimulationMode = false;
        }

        public async Task<List<Product>> RequestProductsAsync()
        {
            // The sample products are added only while the list is empty, so later calls return
            // the same list unchanged.
            await Task.Run(() => this.InitSimulation());
            
            return this.products;
        }

        public async Task<bool> RequestProductPurchaseAsync(string productId)
        {
            bool result = false;

            // The work runs on the thread pool. The exception thrown when SimulationMode is off
            // reaches the caller when the returned task is awaited.
            await Task.Run(() =>
            {
                if (this.SimulationMode)
                {
                    // An unknown product ID, or an empty list because RequestProductsAsync has not
                    // run, leaves the result false and shows no prompt.
                    Product product = this.products.FirstOrDefault(p => p.ID == productId);
                    if (product != null)
                    {
                        // Only an OK answer marks the product purchased and returns true. Cancel
                        // returns false and leaves the product unchanged.
                        if (System.Windows.MessageBox.Show(string.Format("Simulating purchase.Do you want to buy this item ({0})?", product.Name), "Store", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                        {
                            product.Purchased = true;
                            result = true;
                        }
                    }
                }
                else
                {
                    throw new Exception("Windows platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
                }
            });

            return result;
        }

        public async Task<Receipt> RequestReceiptAsync(string productId)
        {
            Receipt receipt = new Receipt();

            await Task.Run(() =>
            {
                if (this.SimulationMode)
                {
                    string dummy = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<Receipt>Simulate content</Receipt>";
                        
                    // The content is the same fixed XML whatever productId is passed, because the
                    // ID is never checked against the product list.
                    receipt.Content = dummy;
                }
                else
                {
                    throw new Exception("Windows platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
                }
            });

            return receipt;
        }

        public async Task ReportConsumablePurchased(string productId)
        {
            await Task.Run(() =>
            {
                if (this.SimulationMode)
                {
                    // An unknown ID is ignored without error, and nothing is changed.
                    Product product = this.products.FirstOrDefault(p => p.ID == productId);
                    if (product != null)
                    {
                        product.Purchased = true;
                    }
                }
                else
                {
                    throw new Exception("Windows platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
                }
            });
        }
        
        private void InitSimulation()
        {
            if (this.SimulationMode)
            {
                if (this.products.Count == 0)
                {
                    this.products.Add(new Product()
                            {
                                ID = "1",
                                Name = "ProductName1",
                                Type = Product.ProductType.Consumable,
                                Description = "ProductDescription1",
                                FormattedPrice = "1$",
                                Purchased = false,
                            });
                            
                    this.products.Add(new Product()
                            {
                                ID = "2",
                                Name = "ProductName2",
                                Type = Product.ProductType.Durable,
                                Description = "ProductDescription2",
                                FormattedPrice = "1$",
                                Purchased = false,
                            });
                }
            }
            else
            {
                throw new Exception("Windows platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
            }
        }
    }
}
