/*
 * Holds one point light as eight floats (32 bytes). The explicit offsets pin each field, with a
 * Vector3 taking 12 bytes and a float 4.
 */
using System.Runtime.InteropServices;

namespace WaveEngine.Common.Graphics
{
    [StructLayout(LayoutKind.Explicit, Size = sizeof(float) * 8)]
    public struct PointLightStruct
    {
        [FieldOffset(0)]
        public Math.Vector3 Position;
        [FieldOffset(12)]
        public float Attenuation;
        [FieldOffset(16)]
        public Math.Vector3 Color;
        [FieldOffset(28)]
        public float Falloff;
    }
}
