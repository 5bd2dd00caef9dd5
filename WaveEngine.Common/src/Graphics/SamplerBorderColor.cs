/*
 * Border colors for samplers, stored in one byte, where TransparentBlack is zero.
 */
namespace WaveEngine.Common.Graphics
{
    public enum SamplerBorderColor : byte
    {
        TransparentBlack = 0,
        OpaqueBlack = 1,
        OpaqueWhite = 2,
    }
}
