using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A point with integer coordinates.
    /// </summary>
    [DataContract]
    public struct Point : IEquatable<Point>
    {
        /// <summary>
        /// The X coordinate.
        /// </summary>
        [DataMember]
        public int X;

        /// <summary>
        /// The Y coordinate.
        /// </summary>
        [DataMember]
        public int Y;

        /// <summary>
        /// Gets the point (0, 0).
        /// </summary>
        public static Point Zero => default(Point);

        /// <inheritdoc />
        public bool Equals(Point other) => this.X == other.X && this.Y == other.Y;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Point other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.X ^ (this.Y * 397);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{X:{0} Y:{1}}}", this.X, this.Y);

        /// <summary>Equality.</summary>
        public static bool operator ==(Point value1, Point value2) => value1.Equals(value2);

        /// <summary>Inequality.</summary>
        public static bool operator !=(Point value1, Point value2) => !value1.Equals(value2);
    }
}
