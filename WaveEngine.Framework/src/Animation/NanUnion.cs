using System.Runtime.InteropServices;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Double and integer views of a value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct NanUnion
    {
        /// <summary>
        /// The double value.
        /// </summary>
        [FieldOffset(0)]
        internal double DoubleValue;

        /// <summary>
        /// The integer value.
        /// </summary>
        [FieldOffset(0)]
        internal ulong UintValue;
    }
}
