using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Depth and stencil state of the pipeline. Compared by value; the adapters cache the native
    /// state by <see cref="GetHashCode"/>.
    /// </summary>
    public struct DepthStencilStateDescription : IEquatable<DepthStencilStateDescription>
    {
        /// <summary>
        /// Whether the depth test is enabled.
        /// </summary>
        public bool DepthEnable;

        /// <summary>
        /// Whether depth is written.
        /// </summary>
        public bool DepthWriteMask;

        /// <summary>
        /// Comparison of the depth test.
        /// </summary>
        public ComparisonFunction DepthFunction;

        /// <summary>
        /// Whether the stencil test is enabled.
        /// </summary>
        public bool StencilEnable;

        /// <summary>
        /// Bits of the stencil buffer read by the test.
        /// </summary>
        public byte StencilReadMask;

        /// <summary>
        /// Bits of the stencil buffer written.
        /// </summary>
        public byte StencilWriteMask;

        /// <summary>
        /// Stencil operations of front faces.
        /// </summary>
        public DepthStencilOperationDescription FrontFace;

        /// <summary>
        /// Stencil operations of back faces.
        /// </summary>
        public DepthStencilOperationDescription BackFace;

        /// <summary>
        /// Reference value of the stencil test.
        /// </summary>
        public int StencilReference;

        /// <summary>
        /// Determines whether the specified description is equal to this one.
        /// </summary>
        /// <param name="other">The other description.</param>
        /// <returns>True if every field is equal.</returns>
        public bool Equals(DepthStencilStateDescription other)
        {
            return this.DepthEnable == other.DepthEnable
                && this.DepthWriteMask == other.DepthWriteMask
                && this.DepthFunction == other.DepthFunction
                && this.StencilEnable == other.StencilEnable
                && this.StencilReadMask == other.StencilReadMask
                && this.StencilWriteMask == other.StencilWriteMask
                && this.FrontFace.Equals(other.FrontFace)
                && this.BackFace.Equals(other.BackFace)
                && this.StencilReference == other.StencilReference;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is DepthStencilStateDescription && this.Equals((DepthStencilStateDescription)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = this.DepthEnable.GetHashCode();
                hash = (hash * 397) ^ this.DepthWriteMask.GetHashCode();
                hash = (hash * 397) ^ (int)this.DepthFunction;
                hash = (hash * 397) ^ this.StencilEnable.GetHashCode();
                hash = (hash * 397) ^ this.StencilReadMask;
                hash = (hash * 397) ^ this.StencilWriteMask;
                hash = (hash * 397) ^ this.FrontFace.GetHashCode();
                hash = (hash * 397) ^ this.BackFace.GetHashCode();
                hash = (hash * 397) ^ this.StencilReference;
                return hash;
            }
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="value1">The first description.</param>
        /// <param name="value2">The second description.</param>
        /// <returns>True if every field is equal.</returns>
        public static bool operator ==(DepthStencilStateDescription value1, DepthStencilStateDescription value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="value1">The first description.</param>
        /// <param name="value2">The second description.</param>
        /// <returns>True if any field differs.</returns>
        public static bool operator !=(DepthStencilStateDescription value1, DepthStencilStateDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
