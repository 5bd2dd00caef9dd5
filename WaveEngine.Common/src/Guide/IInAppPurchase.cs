/*
 * In-app purchase operations on a disposable object, each returning a Task. Initialize takes a
 * string-to-string property map. The product, purchase, receipt and consumable calls take product
 * ids, one for most calls and a sequence for the product request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WaveEngine.Common.Guide
{
    public interface IInAppPurchase : IDisposable
    {
        Task<bool> Initialize(Dictionary<string, string> properties);

        Task<IEnumerable<Product>> RequestProductsAsync(IEnumerable<string> productIds);

        Task<bool> RequestProductPurchaseAsync(string productId);

        Task<Receipt> RequestReceiptAsync(string productId);

        Task<bool> ReportConsumablePurchased(string productId);
    }
}
