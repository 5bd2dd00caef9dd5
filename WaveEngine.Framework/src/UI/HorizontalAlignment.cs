namespace WaveEngine.Framework.UI
{
    /// <summary>
    /// The horizontal alignment of a control in its space.
    /// </summary>
    public enum HorizontalAlignment
    {
        /// <summary>
        /// At the left side.
        /// </summary>
        Left,

        /// <summary>
        /// In the middle.
        /// </summary>
        Center,

        /// <summary>
        /// At the right side.
        /// </summary>
        Right,

        /// <summary>
        /// Filling the width.
        /// </summary>
        Stretch,
    }
}
