namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Pixel format of a texture or a render target. One format may go by several names: each
    /// alias has the value of the format it names.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// 8 bits per channel red, green, blue and alpha, 4 bytes per pixel.
        /// </summary>
        R8G8B8A8 = 0,

        /// <summary>
        /// Same as <see cref="R8G8B8A8"/>.
        /// </summary>
        Rgba = R8G8B8A8,

        /// <summary>
        /// Same as <see cref="R8G8B8A8"/>.
        /// </summary>
        RGBA = R8G8B8A8,

        /// <summary>
        /// Same as <see cref="R8G8B8A8"/>: 32 bits per pixel.
        /// </summary>
        RGBA32 = R8G8B8A8,

        /// <summary>
        /// Same as <see cref="R8G8B8A8"/>.
        /// </summary>
        R8G8B8A8_UNORM = R8G8B8A8,

        /// <summary>
        /// Same as <see cref="R8G8B8A8"/>.
        /// </summary>
        RGBA8888 = R8G8B8A8,

        /// <summary>
        /// 8 bits per channel red, green and blue, 3 bytes per pixel.
        /// </summary>
        R8G8B8 = 1,

        /// <summary>
        /// Same as <see cref="R8G8B8"/>.
        /// </summary>
        Rgb = R8G8B8,

        /// <summary>
        /// Same as <see cref="R8G8B8"/>.
        /// </summary>
        RGB = R8G8B8,

        /// <summary>
        /// 8 bits of luminance, 1 byte per pixel.
        /// </summary>
        L8 = 2,

        /// <summary>
        /// Same as <see cref="L8"/>.
        /// </summary>
        Gray = L8,

        /// <summary>
        /// 8 bits of alpha, 1 byte per pixel.
        /// </summary>
        Alpha8 = 3,

        /// <summary>
        /// Same as <see cref="Alpha8"/>.
        /// </summary>
        Alpha = Alpha8,

        /// <summary>
        /// Same as <see cref="Alpha8"/>.
        /// </summary>
        ALPHA8 = Alpha8,

        /// <summary>
        /// 8 bits of luminance and 8 bits of alpha, 2 bytes per pixel.
        /// </summary>
        L8A8 = 4,

        /// <summary>
        /// Same as <see cref="L8A8"/>.
        /// </summary>
        LuminanceAlpha = L8A8,

        /// <summary>
        /// 5 bits red, 6 bits green and 5 bits blue packed in 2 bytes per pixel.
        /// </summary>
        RGB565 = 5,

        /// <summary>
        /// Same as <see cref="RGB565"/>.
        /// </summary>
        Rgb32 = RGB565,

        /// <summary>
        /// 4 bits per channel red, green, blue and alpha packed in 2 bytes per pixel.
        /// </summary>
        RGBA4444 = 6,

        /// <summary>
        /// Same as <see cref="RGBA4444"/>.
        /// </summary>
        Rgba16 = RGBA4444,

        /// <summary>
        /// Same as <see cref="RGBA4444"/>.
        /// </summary>
        RGBA_4444 = RGBA4444,

        /// <summary>
        /// 5 bits per color channel and 1 bit of alpha packed in 2 bytes per pixel.
        /// </summary>
        RGBA5551 = 7,

        /// <summary>
        /// Alpha only, 1 byte per pixel.
        /// </summary>
        ALPHA = 8,

        /// <summary>
        /// Alpha only texture, 1 byte per pixel.
        /// </summary>
        TEXTURE_A8 = 9,

        /// <summary>
        /// PVRTC compression, 2 bits per pixel.
        /// </summary>
        Pvrtc2 = 10,

        /// <summary>
        /// Same as <see cref="Pvrtc2"/>.
        /// </summary>
        PVR2 = Pvrtc2,

        /// <summary>
        /// PVRTC compression, 4 bits per pixel.
        /// </summary>
        Pvrtc4 = 11,

        /// <summary>
        /// Same as <see cref="Pvrtc4"/>.
        /// </summary>
        PVR4 = Pvrtc4,

        /// <summary>
        /// Same as <see cref="Pvrtc4"/>.
        /// </summary>
        PVR4BPP = Pvrtc4,

        /// <summary>
        /// Same as <see cref="Pvrtc4"/>.
        /// </summary>
        PVR_4bpp_RGBA = Pvrtc4,

        /// <summary>
        /// ETC1 compression, without alpha.
        /// </summary>
        Etc1 = 12,

        /// <summary>
        /// Same as <see cref="Etc1"/>.
        /// </summary>
        ETC1 = Etc1,

        /// <summary>
        /// ETC2 compression with alpha.
        /// </summary>
        ETC2_RGBA = 13,

        /// <summary>
        /// DXT1 compression.
        /// </summary>
        DXT1 = 14,

        /// <summary>
        /// DXT5 compression.
        /// </summary>
        DXT5 = 15,

        /// <summary>
        /// DXT5 compression of sRGB colors.
        /// </summary>
        DXT5_SRGB = 16,

        /// <summary>
        /// 8 bits per channel blue, green, red and alpha, 4 bytes per pixel.
        /// </summary>
        BGRA = 17,

        /// <summary>
        /// 16-bit float red and green channels.
        /// </summary>
        RG16F = 18,

        /// <summary>
        /// 32-bit float red, green, blue and alpha channels, 16 bytes per pixel.
        /// </summary>
        RH_Vector4 = 19,

        /// <summary>
        /// Same as <see cref="RH_Vector4"/>: 16 bytes per pixel.
        /// </summary>
        RGBA16F = RH_Vector4,

        /// <summary>
        /// 16-bit float red, green, blue and alpha channels, 64 bits per pixel.
        /// </summary>
        RH_Half_Vector4 = 20,

        /// <summary>
        /// Same as <see cref="RH_Half_Vector4"/>: 64 bits per pixel.
        /// </summary>
        RGBA64F = RH_Half_Vector4,

        /// <summary>
        /// The depth and stencil format of depth textures.
        /// </summary>
        DefaultDepth = 21,
    }
}
