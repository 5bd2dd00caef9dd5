namespace WaveEngine.Framework
{
    /// <summary>
    /// Operation applied when combining values.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Adds the values.
        /// </summary>
        Add,

        /// <summary>
        /// Substracts the values.
        /// </summary>
        Substract,

        /// <summary>
        /// Multiplies the values.
        /// </summary>
        Multiply,

        /// <summary>
        /// Overrides the value.
        /// </summary>
        Override,

        /// <summary>
        /// Overrides the value only if it is the default one.
        /// </summary>
        OverrideIfDefault,
    }
}
