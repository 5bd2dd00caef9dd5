/*
 * Routes in-app purchase requests either to the platform implementation or to an in-memory
 * simulation. SimulationMode picks the implementation and must be set before the async Initialize
 * succeeds; after that the choice is fixed. Every product, purchase, receipt and consumption call
 * is forwarded unchanged to the implementation in use.
 */
namespace WaveEngine.Framework.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using WaveEngine.Common;
    using WaveEngine.Common.Guide;

    /// <summary>
    /// Service used for do InApp purchase.
    /// </summary>
    public class InAppPurchase : Service
    {
        private readonly IInAppPurchase inAppPurchasePlatform;
        private readonly InAppPurchaseSimulation inAppPurchaseSimulation;
            
        /// <summary>
        /// The implementation every request goes to. It starts as the platform one and only changes
        /// through SimulationMode.
        /// </summary>
        private IInAppPurchase inAppPurchaseInUse;
        private bool isInitialized;
        private bool simulationMode;
        
        public bool SimulationMode
        {
            get
            {
                return this.simulationMode;
            }
            set
            {
                // Only a successful Initialize locks the mode. When Initialize returns false,
                // isInitialized stays false and the mode can still be switched.
                if (this.isInitialized)
                {
                    throw new System.InvalidOperationException("The service is initialized. You cannot change SimulationMode");
                }

                // Assigning the current value does nothing, so the implementation is swapped only
                // on a real change.
                if (this.simulationMode != value)
                {
                    this.simulationMode = value;

                    this.inAppPurchaseInUse = this.simulationMode ?
                        this.inAppPurchaseSimulation :
                        this.inAppPurchasePlatform;
                }
            }
        }
                
        public InAppPurchase(IInAppPurchase inAppPurchase)
        {
            this.inAppPurchasePlatform = inAppPurchase;
            this.inAppPurchaseSimulation = new InAppPurchaseSimulation();
            this.simulationMode = false;
            this.isInitialized = false;            
            this.inAppPurchaseInUse = this.inAppPurchasePlatform;
        }

        /// <summary>
        /// The parameterless service hooks are empty. Real setup happens in the async Initialize
        /// overload below.
        /// </summary>
        protected override void Initialize(){}

        protected override void Terminate(){}

        public async Task<bool> Initialize(Dictionary<string, string> properties)
        {
            // The result comes from whichever implementation SimulationMode selected at this
            // moment, so choose the mode before calling this.
            this.isInitialized = await this.inAppPurchaseInUse.Initialize(properties);
            return this.isInitialized;
        }

        public void SetSimulatedProducts(List<Product> products)
        {
            // Products can only be seeded while the simulation is the implementation in use.
            if (!this.SimulationMode)
            {
                throw new System.InvalidOperationException("SimulationMode is false");
            }

            this.inAppPurchaseSimulation.SetSimulatedProducts(products);
        }

        public Task<IEnumerable<Product>> LoadProductsAsync(params string[] productIds)
        {
            // Copies the params array into a list and uses the enumerable overload. A null array
            // would fail in ToList.
            return this.LoadProductsAsync(productIds.ToList());
        }

        public Task<IEnumerable<Product>> LoadProductsAsync(IEnumerable<string> productIds)
        {
            return this.inAppPurchaseInUse.RequestProductsAsync(productIds);
        }

        public Task<bool> PurchaseProductAsync(string productId)
        {
            return this.inAppPurchaseInUse.RequestProductPurchaseAsync(productId);
        }

        public Task<Receipt> GetReceiptAsync(string productId)
        {
            return this.inAppPurchaseInUse.RequestReceiptAsync(productId);
        }        

        public Task<bool> ConsumePurchaseAsync(string productId)
        {
            return this.inAppPurchaseInUse.ReportConsumablePurchased(productId);
        }
    }
}
