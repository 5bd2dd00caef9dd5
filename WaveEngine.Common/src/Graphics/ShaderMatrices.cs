using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Three 4x4 float matrices at 64 bytes each, so the total is 192 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = sizeof(float) * 16 + sizeof(float) * 16 + sizeof(float) * 16)]
    public struct ShaderMatrices
    {
        [FieldOffset(0)]
        public Matrix WorldViewProj;
        /// <summary>
        /// Each offset is the previous one plus 64 bytes, one whole Matrix.
        /// </summary>
        [FieldOffset(64)]
        public Matrix World;
        [FieldOffset(128)]
        public Matrix WorldInverseTranspose;
    }
}
