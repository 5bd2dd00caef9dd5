/*
 * Texture shapes stored in one byte, where Texture2D is zero and so is the default.
 */
namespace WaveEngine.Common.Graphics
{
    public enum TextureType : byte
    {
        Texture2D = 0,
        Texture2DArray = 1,
        Texture1D = 2,
        Texture1DArray = 3,
        TextureCube = 4,
        TextureCubeArray = 5,
        Texture3D = 6,
    }
}
