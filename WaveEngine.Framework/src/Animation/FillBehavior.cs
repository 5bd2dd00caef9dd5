namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Fill behaviors.
    /// </summary>
    public enum FillBehavior
    {
        /// <summary>
        /// Holds the end value.
        /// </summary>
        HoldEnd,

        /// <summary>
        /// Stops.
        /// </summary>
        Stop,
    }
}
