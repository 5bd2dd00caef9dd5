namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Animation types.
    /// </summary>
    public enum AnimationType : byte
    {
        /// <summary>
        /// Automatic.
        /// </summary>
        Automatic,

        /// <summary>
        /// From.
        /// </summary>
        From,

        /// <summary>
        /// To.
        /// </summary>
        To,

        /// <summary>
        /// By.
        /// </summary>
        By,

        /// <summary>
        /// From and to.
        /// </summary>
        FromTo,

        /// <summary>
        /// From and by.
        /// </summary>
        FromBy,
    }
}
