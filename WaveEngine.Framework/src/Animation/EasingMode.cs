namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Easing modes.
    /// </summary>
    public enum EasingMode
    {
        /// <summary>
        /// Ease in.
        /// </summary>
        EaseIn,

        /// <summary>
        /// Ease out.
        /// </summary>
        EaseOut,

        /// <summary>
        /// Ease in and out.
        /// </summary>
        EaseInOut,
    }
}
