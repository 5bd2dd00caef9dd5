/*
 * Plain stand-in for the native texture compressor WaveEditor.PVRTC.dll that WaveEditor.Exporter's ImageTools
 * calls (through DllImport) for the PVRTC and ETC1 formats of the iOS and Android profiles. No
 * compressor is run: Compress returns a zero-filled buffer of the size the format gives the image
 * (so the exported texture has the right layout and loads), and ReleaseMemory frees it.
 * Built by WaveEditor.Exporter/WaveEditor.Exporter.csproj with the system C compiler.
 */
#include <stdlib.h>

/* The formats, numbered as ImageTools' CompressorFormat. */
enum CompressorFormat
{
    PVRTCI_2bpp_RGB = 0, PVRTCI_2bpp_RGBA = 1, PVRTCI_4bpp_RGB = 2, PVRTCI_4bpp_RGBA = 3,
    PVRTCII_2bpp = 4, PVRTCII_4bpp = 5, ETC1 = 6, DXT1 = 7, DXT2 = 8, DXT3 = 9, DXT4 = 10, DXT5 = 11
};

static int max_int(int a, int b)
{
    return a > b ? a : b;
}

/* Size in bytes of a compressed image: PVRTC pads to 8x8 (4 bpp) or 16x8 (2 bpp) texels,
 * ETC1 and DXT1 take 8 bytes per 4x4 block, DXT2 to DXT5 take 16. */
static int compressed_size(int width, int height, int format)
{
    int blocks = ((width + 3) / 4) * ((height + 3) / 4);
    switch (format)
    {
        case PVRTCI_2bpp_RGB: case PVRTCI_2bpp_RGBA: case PVRTCII_2bpp:
            return max_int(width, 16) * max_int(height, 8) * 2 / 8;
        case PVRTCI_4bpp_RGB: case PVRTCI_4bpp_RGBA: case PVRTCII_4bpp:
            return max_int(width, 8) * max_int(height, 8) * 4 / 8;
        case ETC1: case DXT1:
            return blocks * 8;
        default:
            return blocks * 16;
    }
}

void *Compress(int width, int height, void *data, int format, int *dataSize)
{
    (void)data;
    *dataSize = compressed_size(width, height, format);
    return calloc((size_t)*dataSize, 1);
}

void ReleaseMemory(void *nativeMemory)
{
    free(nativeMemory);
}
