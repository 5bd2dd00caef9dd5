namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Animation states.
    /// </summary>
    public enum AnimationState
    {
        /// <summary>
        /// Stopped.
        /// </summary>
        Stopped,

        /// <summary>
        /// Playing.
        /// </summary>
        Playing,
    }
}
