/*
 * Texture address modes in one byte, where Wrap is zero and so is the default.
 */
namespace WaveEngine.Common.Graphics
{
    public enum TextureAddressMode : byte
    {
        Wrap = 0,
        Mirror = 1,
        Clamp = 2,
        Border = 3,
        Mirror_One = 4,
    }
}
