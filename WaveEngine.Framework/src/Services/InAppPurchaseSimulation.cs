/*
 * Simulates a store over an in-memory product list. SetSimulatedProducts replaces the list, and
 * RequestProductsAsync hands back all of it. A purchase asks the user through a platform message
 * box and marks the matching product on confirmation. Initialize and consumption always report
 * true, and every receipt carries the same fixed content.
 */
namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using WaveEngine.Common.Guide;

    public class InAppPurchaseSimulation : IInAppPurchase
    {
        private List<Product> simulatedProducts;

        public InAppPurchaseSimulation()
        {
            this.simulatedProducts = new List<Product>();
        }
        
        public void SetSimulatedProducts(List<Product> products)
        {
            // Clearing first means repeated calls replace the list rather than add to it. Later
            // adds or removes on the caller's list are not seen, but the Product objects
            // themselves are shared.
            this.simulatedProducts.Clear();
            this.simulatedProducts.AddRange(products);
        }

        public Task<bool> Initialize(Dictionary<string, string> properties)
        {
            return Task<bool>.FromResult(true);
        }

        public Task<bool> ReportConsumablePurchased(string productId)
        {
            return Task<bool>.FromResult(true);
        }

        public async Task<bool> RequestProductPurchaseAsync(string productId)
        {
            bool purchased = false;

            // Matches by exact ID, and the first match wins if IDs repeat. An unknown ID returns
            // false without showing a dialog.
            Product product = simulatedProducts.FirstOrDefault(p => p.ID == productId);

            if (product != null)
            {
                purchased = await WaveServices.Platform.ShowMessageBoxAsync("Simulating purchase",
                    string.Format("Do you want to buy this item ({0})?", productId));

                if (purchased)
                {
                    // Mutates the shared Product object, so lists already returned by
                    // RequestProductsAsync also show it as purchased.
                    product.Purchased = true;
                }
            }

            return purchased;            
        }

        public Task<IEnumerable<Product>> RequestProductsAsync(IEnumerable<string> productIds)
        {            
            // productIds is ignored. The result is backed by the live list, so later
            // SetSimulatedProducts calls change what it yields.
            return Task<IEnumerable<Product>>.FromResult(
                simulatedProducts.Cast<Product>());
        }

        public Task<Receipt> RequestReceiptAsync(string productId)
        {
            Receipt receipt = new Receipt()
            {
                Content = "Simulation content"
            };
            return Task<Receipt>.FromResult(receipt);
        }


        public void Dispose()
        {
        }
    }
}
