/*
 * Texture flags with one bit each, so ShaderResource | RenderTarget gives 3.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    [Flags]
    public enum TextureFlags : byte
    {
        None = 0,
        ShaderResource = 1,
        RenderTarget = 2,
        UnorderedAccess = 4,
        DepthStencil = 8,
        GenerateMipmaps = 16,
    }
}
