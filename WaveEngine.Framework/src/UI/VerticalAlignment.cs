namespace WaveEngine.Framework.UI
{
    /// <summary>
    /// The vertical alignment of a control in its space.
    /// </summary>
    public enum VerticalAlignment
    {
        /// <summary>
        /// At the top.
        /// </summary>
        Top,

        /// <summary>
        /// In the middle.
        /// </summary>
        Center,

        /// <summary>
        /// At the bottom.
        /// </summary>
        Bottom,

        /// <summary>
        /// Filling the height.
        /// </summary>
        Stretch,
    }
}
