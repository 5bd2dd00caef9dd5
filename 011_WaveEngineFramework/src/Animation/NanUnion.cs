namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Double and integer views of a value.
    /// </summary>
    internal struct NanUnion
    {
        /// <summary>
        /// The double value.
        /// </summary>
        internal double DoubleValue;

        /// <summary>
        /// The integer value.
        /// </summary>
        internal ulong UintValue;
    }
}
