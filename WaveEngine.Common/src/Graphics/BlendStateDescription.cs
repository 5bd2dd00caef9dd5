using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Blend state of the pipeline. Compared by value; the adapters cache the native state by
    /// <see cref="GetHashCode"/>.
    /// </summary>
    public struct BlendStateDescription : IEquatable<BlendStateDescription>
    {
        /// <summary>
        /// Blending of the first render target.
        /// </summary>
        public BlendStateRenderTargetDescription RenderTarget0;

        /// <summary>
        /// Determines whether the specified description is equal to this one.
        /// </summary>
        /// <param name="other">The other description.</param>
        /// <returns>True if every field is equal.</returns>
        public bool Equals(BlendStateDescription other)
        {
            return this.RenderTarget0.Equals(other.RenderTarget0);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is BlendStateDescription && this.Equals((BlendStateDescription)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.RenderTarget0.GetHashCode();
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="value1">The first description.</param>
        /// <param name="value2">The second description.</param>
        /// <returns>True if every field is equal.</returns>
        public static bool operator ==(BlendStateDescription value1, BlendStateDescription value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="value1">The first description.</param>
        /// <param name="value2">The second description.</param>
        /// <returns>True if any field differs.</returns>
        public static bool operator !=(BlendStateDescription value1, BlendStateDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
