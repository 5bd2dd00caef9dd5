// Stand-in for the Squish DXT compressor wrapper that WaveEditor.Exporter's ImageTools calls to compress a locked
// 32-bit RGBA image into DXT1 or DXT5 blocks. The compression itself is handed on to the
// BCnEncoder.Net package (BC1 and BC3 are the block formats DXT1 and DXT5 name).
using System.Runtime.InteropServices;
using BCnEncoder.Encoder;
using BCnEncoder.Shared;

namespace WaveEditor.DXTC
{
    /// <summary>
    /// The block format to compress to.
    /// </summary>
    public enum SquishFlags
    {
        /// <summary>
        /// DXT1 (BC1): 8 bytes per 4x4 block, colour only.
        /// </summary>
        kDxt1 = 1,

        /// <summary>
        /// DXT5 (BC3): 16 bytes per 4x4 block, colour and interpolated alpha.
        /// </summary>
        kDxt5 = 4,
    }

    /// <summary>
    /// Compresses images into DXT blocks.
    /// </summary>
    public static class SquishWrapper
    {
        /// <summary>
        /// Compresses an image of 4-byte R, G, B, A pixels.
        /// </summary>
        /// <param name="rgba">The first pixel; rows are width * 4 bytes apart.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="flags">The block format.</param>
        /// <returns>The blocks, row by row of 4x4 blocks.</returns>
        public static unsafe byte[] CompressImage(byte* rgba, int width, int height, SquishFlags flags)
        {
            var pixels = new byte[width * height * 4];
            Marshal.Copy((System.IntPtr)rgba, pixels, 0, pixels.Length);

            var encoder = new BcEncoder(flags == SquishFlags.kDxt1 ? CompressionFormat.Bc1 : CompressionFormat.Bc3);
            encoder.OutputOptions.GenerateMipMaps = false;
            return encoder.EncodeToRawBytes(pixels, width, height, PixelFormat.Rgba32, 0, out int mipWidth, out int mipHeight);
        }
    }
}
