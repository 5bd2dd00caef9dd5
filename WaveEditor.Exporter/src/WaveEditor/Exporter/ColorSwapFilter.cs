namespace WaveEditor.Exporter
{
    /// <summary>
    /// How the colour components of an image are swapped (see BitmapExtensions.SwapColorsCopy).
    /// </summary>
    public class ColorSwapFilter
    {
        /// <summary>
        /// The swaps of colour components.
        /// </summary>
        public enum ColorSwapType
        {
            /// <summary>
            /// The three colour components rotate one way.
            /// </summary>
            ShiftRight,

            /// <summary>
            /// The three colour components rotate the other way.
            /// </summary>
            ShiftLeft,

            /// <summary>
            /// Red and blue trade places.
            /// </summary>
            SwapBlueAndRed,

            /// <summary>
            /// Blue and green trade places.
            /// </summary>
            SwapBlueAndGreen,

            /// <summary>
            /// Red and green trade places.
            /// </summary>
            SwapRedAndGreen,
        }

        /// <summary>
        /// Gets or sets the swap.
        /// </summary>
        public ColorSwapType SwapType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the components are inverted before the swap.
        /// </summary>
        public bool InvertColorsWhenSwapping { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the components are halved before the swap.
        /// </summary>
        public bool SwapHalfColorValues { get; set; }
    }
}
