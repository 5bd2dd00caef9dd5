namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Clock states.
    /// </summary>
    public enum ClockState
    {
        /// <summary>
        /// Active.
        /// </summary>
        Active,

        /// <summary>
        /// Filling.
        /// </summary>
        Filling,

        /// <summary>
        /// Stopped.
        /// </summary>
        Stopped,
    }
}
