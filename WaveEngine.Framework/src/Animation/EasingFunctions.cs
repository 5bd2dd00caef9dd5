namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Easing functions.
    /// </summary>
    public enum EasingFunctions
    {
        /// <summary>
        /// Cubic easing.
        /// </summary>
        Cubic,

        /// <summary>
        /// Circle easing.
        /// </summary>
        Circle,

        /// <summary>
        /// Back easing.
        /// </summary>
        Back,
    }
}
