using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Rectangle of the render target where a scene is drawn, with the depth range it writes.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public struct Viewport : IEquatable<Viewport>
    {
        /// <summary>
        /// The empty viewport: the adapter replaces it with the whole screen.
        /// </summary>
        public static readonly Viewport Empty = default(Viewport);

        /// <summary>
        /// The left side.
        /// </summary>
        [DataMember]
        public float X;

        /// <summary>
        /// The top side.
        /// </summary>
        [DataMember]
        public float Y;

        /// <summary>
        /// The width.
        /// </summary>
        [DataMember]
        public float Width;

        /// <summary>
        /// The height.
        /// </summary>
        [DataMember]
        public float Height;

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
        /// Initializes a new instance of the <see cref="Viewport"/> struct, with the depth range
        /// from 0 to 1.
        /// </summary>
        /// <param name="x">The left side.</param>
        /// <param name="y">The top side.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public Viewport(float x, float y, float width, float height)
            : this(x, y, width, height, 0, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Viewport"/> struct.
        /// </summary>
        /// <param name="x">The left side.</param>
        /// <param name="y">The top side.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="minDepth">The minimum depth.</param>
        /// <param name="maxDepth">The maximum depth.</param>
        public Viewport(float x, float y, float width, float height, float minDepth, float maxDepth)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
            this.MinDepth = minDepth;
            this.MaxDepth = maxDepth;
        }

        /// <summary>
        /// Determines whether the specified viewport is equal to this one.
        /// </summary>
        /// <param name="other">The other viewport.</param>
        /// <returns>True if every field is equal.</returns>
        public bool Equals(Viewport other)
        {
            return this.X == other.X
                && this.Y == other.Y
                && this.Width == other.Width
                && this.Height == other.Height
                && this.MinDepth == other.MinDepth
                && this.MaxDepth == other.MaxDepth;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is Viewport && this.Equals((Viewport)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = this.X.GetHashCode();
                hash = (hash * 397) ^ this.Y.GetHashCode();
                hash = (hash * 397) ^ this.Width.GetHashCode();
                hash = (hash * 397) ^ this.Height.GetHashCode();
                hash = (hash * 397) ^ this.MinDepth.GetHashCode();
                hash = (hash * 397) ^ this.MaxDepth.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="value1">The first viewport.</param>
        /// <param name="value2">The second viewport.</param>
        /// <returns>True if every field is equal.</returns>
        public static bool operator ==(Viewport value1, Viewport value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="value1">The first viewport.</param>
        /// <param name="value2">The second viewport.</param>
        /// <returns>True if any field differs.</returns>
        public static bool operator !=(Viewport value1, Viewport value2)
        {
            return !value1.Equals(value2);
        }
    }
}
