using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Blending of one render target.
    /// </summary>
    public struct BlendStateRenderTargetDescription : IEquatable<BlendStateRenderTargetDescription>
    {
        /// <summary>
        /// Whether blending is enabled.
        /// </summary>
        public bool BlendEnable;

        /// <summary>
        /// Factor of the source color.
        /// </summary>
        public Blend SourceBlendColor;

        /// <summary>
        /// Factor of the destination color.
        /// </summary>
        public Blend DestinationBlendColor;

        /// <summary>
        /// How the weighted colors are combined.
        /// </summary>
        public BlendOperation BlendOperationColor;

        /// <summary>
        /// Factor of the source alpha.
        /// </summary>
        public Blend SourceBlendAlpha;

        /// <summary>
        /// Factor of the destination alpha.
        /// </summary>
        public Blend DestinationBlendAlpha;

        /// <summary>
        /// How the weighted alphas are combined.
        /// </summary>
        public BlendOperation BlendOperationAlpha;

        /// <summary>
        /// The channels written.
        /// </summary>
        public ColorWriteChannels ColorWriteChannels;

        /// <summary>
        /// Determines whether the specified description is equal to this one.
        /// </summary>
        /// <param name="other">The other description.</param>
        /// <returns>True if every field is equal.</returns>
        public bool Equals(BlendStateRenderTargetDescription other)
        {
            return this.BlendEnable == other.BlendEnable
                && this.SourceBlendColor == other.SourceBlendColor
                && this.DestinationBlendColor == other.DestinationBlendColor
                && this.BlendOperationColor == other.BlendOperationColor
                && this.SourceBlendAlpha == other.SourceBlendAlpha
                && this.DestinationBlendAlpha == other.DestinationBlendAlpha
                && this.BlendOperationAlpha == other.BlendOperationAlpha
                && this.ColorWriteChannels == other.ColorWriteChannels;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is BlendStateRenderTargetDescription && this.Equals((BlendStateRenderTargetDescription)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = this.BlendEnable.GetHashCode();
                hash = (hash * 397) ^ (int)this.SourceBlendColor;
                hash = (hash * 397) ^ (int)this.DestinationBlendColor;
                hash = (hash * 397) ^ (int)this.BlendOperationColor;
                hash = (hash * 397) ^ (int)this.SourceBlendAlpha;
                hash = (hash * 397) ^ (int)this.DestinationBlendAlpha;
                hash = (hash * 397) ^ (int)this.BlendOperationAlpha;
                hash = (hash * 397) ^ (int)this.ColorWriteChannels;
                return hash;
            }
        }
    }
}
