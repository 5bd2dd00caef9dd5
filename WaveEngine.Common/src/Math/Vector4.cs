using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A four-component vector of floats.
    /// </summary>
    [DataContract]
    public struct Vector4 : IEquatable<Vector4>
    {
        /// <summary>
        /// The X component.
        /// </summary>
        [DataMember]
        public float X;

        /// <summary>
        /// The Y component.
        /// </summary>
        [DataMember]
        public float Y;

        /// <summary>
        /// The Z component.
        /// </summary>
        [DataMember]
        public float Z;

        /// <summary>
        /// The W component.
        /// </summary>
        [DataMember]
        public float W;

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector4"/> struct.
        /// </summary>
        /// <param name="x">The X component.</param>
        /// <param name="y">The Y component.</param>
        /// <param name="z">The Z component.</param>
        /// <param name="w">The W component.</param>
        public Vector4(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        /// <summary>
        /// The X, Y and Z components.
        /// </summary>
        /// <returns>The 3D vector.</returns>
        public Vector3 ToVector3()
        {
            return new Vector3(this.X, this.Y, this.Z);
        }

        /// <inheritdoc />
        public bool Equals(Vector4 other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z && this.W == other.W;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Vector4 other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.X.GetHashCode() ^ (this.Y.GetHashCode() * 397) ^ (this.Z.GetHashCode() * 7919) ^ (this.W.GetHashCode() * 104729);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{X:{0} Y:{1} Z:{2} W:{3}}}", this.X, this.Y, this.Z, this.W);

        /// <summary>Negation.</summary>
        public static Vector4 operator -(Vector4 value) => new Vector4(-value.X, -value.Y, -value.Z, -value.W);
    }
}
