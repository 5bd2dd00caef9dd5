/*
 * Records one mapping of a graphics resource: the resource, the map mode, a pointer to the mapped
 * bytes and their size, with the subresource index and the row and slice pitch. Every field is
 * readonly, so a value is fixed once built.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    public struct MappedResource
    {
        public MappedResource(GraphicsResource resource, MapMode mode, IntPtr data, uint sizeInBytes)
        {
            this.Resource = resource;
            this.Data = data;
            this.Mode = mode;
            this.SizeInBytes = sizeInBytes;
            // A struct constructor must assign every readonly field, so the three values this form
            // lacks are set to zero.
            this.SubresourceIndex = 0;
            this.RowPitch = 0;
            this.SlicePitch = 0;
        }

        public MappedResource(GraphicsResource resource, MapMode mode, IntPtr data, uint sizeInBytes, uint subResourceIndex, uint rowPitch, uint slicePitch)
        {
            this.Resource = resource;
            this.Data = data;
            this.Mode = mode;
            this.SizeInBytes = sizeInBytes;
            this.SubresourceIndex = subResourceIndex;
            this.RowPitch = rowPitch;
            this.SlicePitch = slicePitch;
        }

        public readonly GraphicsResource Resource;
        public readonly MapMode Mode;
        public readonly IntPtr Data;
        public readonly uint SizeInBytes;
        public readonly uint SubresourceIndex;
        public readonly uint RowPitch;
        public readonly uint SlicePitch;
    }
}
