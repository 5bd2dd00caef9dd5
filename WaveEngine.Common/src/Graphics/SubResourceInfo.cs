/*
 * Describes one subresource, picked by MipLevel and ArrayLayer, through its byte size, 64-bit
 * offset, row and slice pitches, and mip dimensions.
 */
namespace WaveEngine.Common.Graphics
{
    public struct SubResourceInfo
    {
        public uint SizeInBytes;
        public ulong Offset;
        public uint RowPitch;
        public uint SlicePitch;
        public uint MipWidth;
        public uint MipHeight;
        public uint MipDepth;
        public uint MipLevel;
        public uint ArrayLayer;
    }
}
