namespace WaveEngine.Common.Guide
{
    /// <summary>
    /// A product of the in-app purchase store.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Kinds of product.
        /// </summary>
        public enum ProductType
        {
            /// <summary>
            /// Bought again each time it is used up.
            /// </summary>
            Consumable,

            /// <summary>
            /// Bought once and kept.
            /// </summary>
            Durable,
        }

        /// <summary>
        /// Gets or sets the product identifier in the store.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the kind of product.
        /// </summary>
        public ProductType Type { get; set; }

        /// <summary>
        /// Gets or sets the price as the store shows it.
        /// </summary>
        public string FormattedPrice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the product has been purchased.
        /// </summary>
        public bool Purchased { get; set; }
    }
}
