using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A rectangle with integer position and size; X and Y are its top-left corner.
    /// </summary>
    [DataContract]
    public struct Rectangle : IEquatable<Rectangle>
    {
        /// <summary>
        /// The X coordinate of the top-left corner.
        /// </summary>
        [DataMember]
        public int X;

        /// <summary>
        /// The Y coordinate of the top-left corner.
        /// </summary>
        [DataMember]
        public int Y;

        /// <summary>
        /// The width.
        /// </summary>
        [DataMember]
        public int Width;

        /// <summary>
        /// The height.
        /// </summary>
        [DataMember]
        public int Height;

        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> struct.
        /// </summary>
        /// <param name="x">The X coordinate of the top-left corner.</param>
        /// <param name="y">The Y coordinate of the top-left corner.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public Rectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets the rectangle with every value 0.
        /// </summary>
        public static Rectangle Empty => default(Rectangle);

        /// <summary>
        /// Writes the rectangle as (X, Y, Width, Height).
        /// </summary>
        /// <param name="result">The vector written to.</param>
        public void ToVector4(ref Vector4 result)
        {
            result.X = this.X;
            result.Y = this.Y;
            result.Z = this.Width;
            result.W = this.Height;
        }

        /// <inheritdoc />
        public bool Equals(Rectangle other) => this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Rectangle other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.X ^ (this.Y * 397) ^ (this.Width * 7919) ^ (this.Height * 104729);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{X:{0} Y:{1} Width:{2} Height:{3}}}", this.X, this.Y, this.Width, this.Height);

        /// <summary>Equality.</summary>
        public static bool operator ==(Rectangle value1, Rectangle value2) => value1.Equals(value2);

        /// <summary>Inequality.</summary>
        public static bool operator !=(Rectangle value1, Rectangle value2) => !value1.Equals(value2);
    }
}
