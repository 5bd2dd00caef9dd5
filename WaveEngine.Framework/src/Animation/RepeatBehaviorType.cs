namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Repeat behavior types.
    /// </summary>
    internal enum RepeatBehaviorType
    {
        /// <summary>
        /// Repeats a number of iterations.
        /// </summary>
        IterationCount,

        /// <summary>
        /// Repeats for a duration.
        /// </summary>
        RepeatDuration,

        /// <summary>
        /// Repeats forever.
        /// </summary>
        Forever,
    }
}
