namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Rasterizer presets of a render layer. Without DepthClipped the depth is clamped instead of
    /// clipped.
    /// </summary>
    public enum RasterizeStateEnum
    {
        CullNone = 0,
        CullClockwise = 1,
        CullCounterClockwise = 2,
        CullClockwiseDepthClipped = 3,
        CullCounterClockwiseDepthClipped = 4,
        CullCounterClockwiseScissor = 5,
    }
}
