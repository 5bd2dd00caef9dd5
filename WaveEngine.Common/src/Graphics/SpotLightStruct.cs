/*
 * Holds one spot light in 48 bytes (twelve floats). Direction starts at offset 32 and ends at byte
 * 44, so the last 4 bytes stay unused.
 */
using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    [StructLayout(LayoutKind.Explicit, Size = sizeof(float) * (4 + 4 + 4))]
    public struct SpotLightStruct
    {
        [FieldOffset(0)]
        public Vector3 Position;
        [FieldOffset(12)]
        public float ConeAngle;
        [FieldOffset(16)]
        public Vector3 Color;
        [FieldOffset(28)]
        public float Falloff;
        [FieldOffset(32)]
        public Vector3 Direction;
    }
}
