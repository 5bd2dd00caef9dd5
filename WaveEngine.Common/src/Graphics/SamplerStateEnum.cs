/*
 * Preset sampler states, grouped by filter and then by address mode, with Custom as value 9.
 */
namespace WaveEngine.Common.Graphics
{
    public enum SamplerStateEnum
    {
        PointClamp = 0,
        PointWrap = 1,
        PointMirror = 2,
        LinearClamp = 3,
        LinearWrap = 4,
        /// <summary>
        /// Another name for LinearWrap with the same value 4, so the two compare equal.
        /// </summary>
        LinearRepeat = LinearWrap,
        LinearMirror = 5,
        AnisotropicClamp = 6,
        AnisotropicWrap = 7,
        AnisotropicMirror = 8,
        Custom = 9,
    }
}
