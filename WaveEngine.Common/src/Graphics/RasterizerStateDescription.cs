using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Describes the rasterizer state.
    /// </summary>
    public struct RasterizerStateDescription : IEquatable<RasterizerStateDescription>
    {
        /// <summary>
        /// The classic rasterizer state.
        /// </summary>
        /// <returns>
        /// This method returns a RasterizerStateDescription which is initialized with the default values.
        /// </returns>
        public static RasterizerStateDescription Default
        {
            get
            {
                // default zeroes every field before SetDefault. Each access returns a new copy, so
                // callers may modify it freely.
                RasterizerStateDescription description = default(RasterizerStateDescription);
                description.SetDefault();
                return description;
            }
        }

        /// <summary>
        /// The fill mode to use when rendering (default is solid).
        /// </summary>
        public FillMode FillMode;

        /// <summary>
        /// Control if we need to render back or front faces of triangles (default is <see cref="Graphics.CullMode.CullCounterClockwiseFace"/>).
        /// </summary>
        public CullMode CullMode;

        /// <summary>
        /// The is front counter clockwise (default is false).
        /// </summary>
        public bool FrontCounterClockwise;

        /// <summary>
        /// Depth value added to a given pixel.
        /// </summary>
        public int DepthBias;

        /// <summary>
        /// Maximum depth bias of a pixel.
        /// </summary>
        public float DepthBiasClamp;

        /// <summary>
        /// Scalar on a given pixel's slope.
        /// </summary>
        public float SlopeScaledDepthBias;

        /// <summary>
        /// The depth clip enable.
        /// </summary>
        public bool DepthClipEnable;

        /// <summary>
        /// The scissor enable.
        /// </summary>
        public bool ScissorEnable;

        /// <summary>
        /// The antialiased line enable.
        /// </summary>
        public bool AntialiasedLineEnable;

        /// <summary>
        /// Sets the default values: solid fill, back face culling, clockwise front faces, no depth bias,
        /// depth clip enabled, scissor and antialiased lines disabled.
        /// </summary>
        public void SetDefault()
        {
            // DepthClipEnable is the only flag set to true.
            this.FillMode = FillMode.Solid;
            this.CullMode = CullMode.CullCounterClockwiseFace;
            this.FrontCounterClockwise = false;
            this.DepthBias = 0;
            this.SlopeScaledDepthBias = 0;
            this.DepthBiasClamp = 0;
            this.DepthClipEnable = true;
            this.ScissorEnable = false;
            this.AntialiasedLineEnable = false;
        }

        /// <summary>
        /// Determines whether the specified rasterizer state description is equal to the current one.
        /// </summary>
        /// <param name="other">The other rasterizer state description</param>
        /// <returns>True if the objects have the same values otherwise false.</returns>
        public bool Equals(RasterizerStateDescription other)
        {
            // The float fields use Equals, so NaN compares equal to NaN here.
            return this.FillMode == other.FillMode &&
                   this.CullMode == other.CullMode &&
                   this.FrontCounterClockwise == other.FrontCounterClockwise &&
                   this.DepthBias == other.DepthBias &&
                   this.DepthBiasClamp.Equals(other.DepthBiasClamp) &&
                   this.SlopeScaledDepthBias.Equals(other.SlopeScaledDepthBias) &&
                   this.DepthClipEnable == other.DepthClipEnable &&
                   this.ScissorEnable == other.ScissorEnable &&
                   this.AntialiasedLineEnable == other.AntialiasedLineEnable;
        }

        /// <summary>
        /// Determines whether the specified rasterizer state description is equal to the current one.
        /// </summary>
        /// <param name="obj">The other rasterizer state description</param>
        /// <returns>True if the objects have the same values otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is RasterizerStateDescription && this.Equals((RasterizerStateDescription)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                CullMode currentCullMode;
                // Cull mode is normalised by winding: culling counter-clockwise faces with
                // counter-clockwise fronts hashes like culling clockwise faces with clockwise fronts. FrontCounterClockwise is not hashed itself.
                // Equals still tells these apart, so they only share a hash.
                switch (this.CullMode)
                {
                    case CullMode.CullClockwiseFace:
                        currentCullMode = this.FrontCounterClockwise ? CullMode.CullCounterClockwiseFace : CullMode.CullClockwiseFace;
                        break;
                    case CullMode.CullCounterClockwiseFace:
                        currentCullMode = this.FrontCounterClockwise ? CullMode.CullClockwiseFace : CullMode.CullCounterClockwiseFace;
                        break;
                    case CullMode.None:
                        currentCullMode = this.CullMode;
                        break;

                    default:
                        currentCullMode = this.CullMode;
                        break;
                }

                // Enum values are cast to byte before combining, and overflow wraps inside
                // unchecked.
                int hash = ((byte)this.FillMode * 397) ^ (byte)currentCullMode;
                hash = (hash * 397) ^ this.DepthBias;
                hash = (hash * 397) ^ this.DepthBiasClamp.GetHashCode();
                hash = (hash * 397) ^ this.SlopeScaledDepthBias.GetHashCode();
                hash = (hash * 397) ^ this.DepthClipEnable.GetHashCode();
                hash = (hash * 397) ^ this.ScissorEnable.GetHashCode();
                hash = (hash * 397) ^ this.AntialiasedLineEnable.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Equality operator for RasterizerStateDescription
        /// </summary>
        /// <param name="value1">Current rasterizer state description</param>
        /// <param name="value2">Other rasterizer state description</param>
        /// <returns>True if both rasterizer state description have all properties with same values. False otherwise.</returns>
        public static bool operator ==(RasterizerStateDescription value1, RasterizerStateDescription value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Not equality operator for RasterizerStateDescription
        /// </summary>
        /// <param name="value1">Current rasterizer state description</param>
        /// <param name="value2">Other rasterizer state description</param>
        /// <returns>True if both rasterizer state description have properties with different values. False otherwise.</returns>
        public static bool operator !=(RasterizerStateDescription value1, RasterizerStateDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
