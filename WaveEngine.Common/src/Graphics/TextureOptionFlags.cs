/*
 * Extra texture options in one byte, where None is zero and TextureCube is one.
 */
namespace WaveEngine.Common.Graphics
{
    public enum TextureOptionFlags : byte
    {
        None = 0,
        TextureCube = 1,
    }
}
