namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// The numeric values are part of the contract, so append new states instead of renumbering.
    /// </summary>
    public enum RasterizeStateEnum
    {
        CullFront = 0,
        CullBack = 1,
        None = 2,
        WireframeCullFront = 3,
        WireframeCullBack = 4,
        WireframeCullNone = 5,
        Custom = 6,
    }
}
