/*
 * Usage modes of a graphics resource, stored in one byte, where Default is zero.
 */
namespace WaveEngine.Common.Graphics
{
    public enum ResourceUsage : byte
    {
        Default = 0,
        Immutable = 1,
        Dynamic = 2,
        Staging = 3,
    }
}
