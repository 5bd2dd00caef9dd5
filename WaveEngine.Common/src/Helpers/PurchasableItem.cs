namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// An item offered for in-app purchase.
    /// </summary>
    public class PurchasableItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PurchasableItem"/> class.
        /// </summary>
        /// <param name="id">The product identifier.</param>
        /// <param name="description">The description.</param>
        /// <param name="price">The price.</param>
        /// <param name="formattedPrice">The price as shown to the user.</param>
        public PurchasableItem(string id, string description, string price, string formattedPrice)
        {
            this.Id = id;
            this.Description = description;
            this.Price = price;
            this.FormattedPrice = formattedPrice;
        }

        /// <summary>
        /// Gets the product identifier.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the price.
        /// </summary>
        public string Price { get; private set; }

        /// <summary>
        /// Gets the price as shown to the user.
        /// </summary>
        public string FormattedPrice { get; private set; }
    }
}
