using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Stencil operations for one face orientation.
    /// </summary>
    public struct DepthStencilOperationDescription : IEquatable<DepthStencilOperationDescription>
    {
        /// <summary>
        /// Operation when the stencil test fails.
        /// </summary>
        public StencilOperation StencilFailOperation;

        /// <summary>
        /// Operation when the stencil test passes and the depth test fails.
        /// </summary>
        public StencilOperation StencilDepthFailOperation;

        /// <summary>
        /// Operation when both tests pass.
        /// </summary>
        public StencilOperation StencilPassOperation;

        /// <summary>
        /// Comparison of the stencil test.
        /// </summary>
        public ComparisonFunction StencilFunction;

        /// <summary>
        /// Determines whether the specified description is equal to this one.
        /// </summary>
        /// <param name="other">The other description.</param>
        /// <returns>True if every field is equal.</returns>
        public bool Equals(DepthStencilOperationDescription other)
        {
            return this.StencilFailOperation == other.StencilFailOperation
                && this.StencilDepthFailOperation == other.StencilDepthFailOperation
                && this.StencilPassOperation == other.StencilPassOperation
                && this.StencilFunction == other.StencilFunction;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is DepthStencilOperationDescription && this.Equals((DepthStencilOperationDescription)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (int)this.StencilFailOperation;
                hash = (hash * 397) ^ (int)this.StencilDepthFailOperation;
                hash = (hash * 397) ^ (int)this.StencilPassOperation;
                hash = (hash * 397) ^ (int)this.StencilFunction;
                return hash;
            }
        }
    }
}
