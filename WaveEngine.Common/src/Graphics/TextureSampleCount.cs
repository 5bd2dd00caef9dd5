/*
 * Each value is log2 of the sample count, not the count itself, so Count8 is 3 and Count32 is 5.
 */
namespace WaveEngine.Common.Graphics
{
    public enum TextureSampleCount : byte
    {
        None = 0,
        Count2 = 1,
        Count4 = 2,
        Count8 = 3,
        Count16 = 4,
        Count32 = 5,
    }
}
