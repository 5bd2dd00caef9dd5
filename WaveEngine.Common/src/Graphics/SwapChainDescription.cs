using System;

#pragma warning disable 1591

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Swap chain settings compared by value. Equals and GetHashCode cover the same ten fields, and
    /// a new field must be added to both.
    /// </summary>
    public struct SwapChainDescription : IEquatable<SwapChainDescription>
    {
        public SurfaceInfo SurfaceInfo;

        public uint Width;

        /// <summary>
        /// The height of the swapchain after the resize.
        /// </summary>
        public uint Height;

        /// <summary>
        /// The refresh rate for windowed SwapChain.
        /// For the Vsync use the GraphicsDevice's VerticalSync functions.
        /// </summary>
        public uint RefreshRate;

        /// <summary>
        /// The pixel format of the Color Buffer.
        /// </summary>
        public PixelFormat ColorTargetFormat;

        public TextureFlags ColorTargetFlags;

        /// <summary>
        /// The pixel format of the Depth and Stencil Buffers.
        /// </summary>
        public PixelFormat DepthStencilTargetFormat;

        public TextureFlags DepthStencilTargetFlags;

        /// <summary>
        ///  Description of the multi-sampling level requested
        /// </summary>
        public TextureSampleCount SampleCount;

        /// <summary>
        /// If true, the application is a windowed app.
        /// </summary>
        public bool IsWindowed;

        public bool Equals(SwapChainDescription other)
        {
            // SurfaceInfo equality compares its handle array by reference, so a description
            // rebuilt with a new array holding the same handles is not equal.
            return this.SurfaceInfo.Equals(other.SurfaceInfo) &&
                this.Width == other.Width &&
                this.Height == other.Height &&
                this.RefreshRate == other.RefreshRate &&
                this.ColorTargetFormat == other.ColorTargetFormat &&
                this.ColorTargetFlags == other.ColorTargetFlags &&
                this.DepthStencilTargetFormat == other.DepthStencilTargetFormat &&
                this.DepthStencilTargetFlags == other.DepthStencilTargetFlags &&
                this.SampleCount.Equals(other.SampleCount) &&
                this.IsWindowed == other.IsWindowed;
        }

        /// <summary>
        /// null or a boxed value of another type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is SwapChainDescription && this.Equals((SwapChainDescription)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Throws if SurfaceInfo.Handles is null, because SurfaceInfo hashes every handle.
                var hashCode = this.SurfaceInfo.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)this.Width;
                hashCode = (hashCode * 397) ^ (int)this.Height;
                hashCode = (hashCode * 397) ^ (int)this.RefreshRate;
                hashCode = (hashCode * 397) ^ (int)this.ColorTargetFormat;
                hashCode = (hashCode * 397) ^ (int)this.ColorTargetFlags;
                hashCode = (hashCode * 397) ^ (int)this.DepthStencilTargetFormat;
                hashCode = (hashCode * 397) ^ (int)this.DepthStencilTargetFlags;
                // unchecked lets the multiply wrap. The uint and enum fields are cast to int, so
                // large uint values become negative instead of throwing.
                hashCode = (hashCode * 397) ^ (int)this.SampleCount;
                hashCode = (hashCode * 397) ^ this.IsWindowed.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(SwapChainDescription value1, SwapChainDescription value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(SwapChainDescription value1, SwapChainDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
