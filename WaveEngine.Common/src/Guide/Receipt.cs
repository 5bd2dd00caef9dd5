namespace WaveEngine.Common.Guide
{
    /// <summary>
    /// Receipt of a purchase, as the store gives it.
    /// </summary>
    public class Receipt
    {
        /// <summary>
        /// Gets or sets the content of the receipt.
        /// </summary>
        public string Content { get; set; }
    }
}
