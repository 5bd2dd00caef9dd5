using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Part of the depth buffer range that a camera or a render layer writes to.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public struct DepthRange : IEquatable<DepthRange>
    {
        /// <summary>
        /// The minimum depth.
        /// </summary>
        [DataMember]
        public float MinDepth;

        /// <summary>
        /// The maximum depth.
        /// </summary>
        [DataMember]
        public float MaxDepth;

        /// <summary>
        /// Gets the whole depth range, from 0 to 1.
        /// </summary>
        public static DepthRange Default
        {
            get
            {
                return new DepthRange(0, 1);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DepthRange"/> struct.
        /// </summary>
        /// <param name="minDepth">The minimum depth.</param>
        /// <param name="maxDepth">The maximum depth.</param>
        public DepthRange(float minDepth, float maxDepth)
        {
            this.MinDepth = minDepth;
            this.MaxDepth = maxDepth;
        }

        /// <summary>
        /// Places a range inside another one: the inner range is taken relative to the outer, so
        /// an inner range of 0.999 to 1 inside an outer range of 0 to 0.5 gives 0.4995 to 0.5.
        /// </summary>
        /// <param name="outer">The outer range, e.g. the camera's.</param>
        /// <param name="inner">The inner range, e.g. the render layer's.</param>
        /// <returns>The resulting range.</returns>
        public static DepthRange ComputeDepthRange(ref DepthRange outer, ref DepthRange inner)
        {
            float length = outer.MaxDepth - outer.MinDepth;
            return new DepthRange(
                outer.MinDepth + (inner.MinDepth * length),
                outer.MinDepth + (inner.MaxDepth * length));
        }

        /// <summary>
        /// Determines whether the specified range is equal to this one.
        /// </summary>
        /// <param name="other">The other range.</param>
        /// <returns>True if both depths are equal.</returns>
        public bool Equals(DepthRange other)
        {
            return this.MinDepth == other.MinDepth && this.MaxDepth == other.MaxDepth;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is DepthRange && this.Equals((DepthRange)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                return (this.MinDepth.GetHashCode() * 397) ^ this.MaxDepth.GetHashCode();
            }
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="value1">The first range.</param>
        /// <param name="value2">The second range.</param>
        /// <returns>True if both depths are equal.</returns>
        public static bool operator ==(DepthRange value1, DepthRange value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="value1">The first range.</param>
        /// <param name="value2">The second range.</param>
        /// <returns>True if a depth differs.</returns>
        public static bool operator !=(DepthRange value1, DepthRange value2)
        {
            return !value1.Equals(value2);
        }
    }
}
