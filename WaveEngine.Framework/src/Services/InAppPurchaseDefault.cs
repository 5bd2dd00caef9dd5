/*
 * Fallback in-app purchase implementation for platforms without store support. Initialize reports
 * success, but the product, purchase, receipt and consumption requests each throw an Exception
 * that points the caller to simulation mode.
 */
namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using WaveEngine.Common.Guide;

    public class InAppPurchaseDefault : IInAppPurchase
    {
        public InAppPurchaseDefault()
        {
        }                

        public Task<bool> Initialize(Dictionary<string, string> properties)
        {
            // Succeeding here means that, behind InAppPurchase, the service counts as initialized,
            // so SimulationMode can no longer be switched afterwards.
            return Task<bool>.FromResult(true);
        }

        public Task<IEnumerable<Product>> RequestProductsAsync(IEnumerable<string> productIds)
        {
            // Throws synchronously instead of returning a faulted task, so the exception surfaces
            // at the call site before any await.
            throw new Exception("This platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");                        
        }

        public Task<bool> RequestProductPurchaseAsync(string productId)
        {
            throw new Exception("This platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
        }

        public Task<Receipt> RequestReceiptAsync(string productId)
        {
            throw new Exception("This platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
        }

        public Task<bool> ReportConsumablePurchased(string productId)
        {
            throw new Exception("This platform don't support InAppPurchase service. Check with InAppPurchase.SimulationMode = true.");
        }

        public void Dispose()
        {
        }
    }
}
