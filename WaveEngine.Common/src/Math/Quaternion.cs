using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A rotation quaternion: X, Y, Z are the vector part and W the scalar part. The product
    /// q1 * q2 rotates by q2 first and then by q1, so a world orientation is
    /// parent * local.
    /// </summary>
    [DataContract]
    public struct Quaternion : IEquatable<Quaternion>
    {
        /// <summary>
        /// The X component of the vector part.
        /// </summary>
        [DataMember]
        public float X;

        /// <summary>
        /// The Y component of the vector part.
        /// </summary>
        [DataMember]
        public float Y;

        /// <summary>
        /// The Z component of the vector part.
        /// </summary>
        [DataMember]
        public float Z;

        /// <summary>
        /// The scalar part.
        /// </summary>
        [DataMember]
        public float W;

        /// <summary>
        /// Initializes a new instance of the <see cref="Quaternion"/> struct.
        /// </summary>
        /// <param name="x">The X component.</param>
        /// <param name="y">The Y component.</param>
        /// <param name="z">The Z component.</param>
        /// <param name="w">The W component.</param>
        public Quaternion(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        /// <summary>
        /// Gets the quaternion that does not rotate.
        /// </summary>
        public static Quaternion Identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>
        /// A rotation around an axis.
        /// </summary>
        /// <param name="axis">The axis; it should be of length one.</param>
        /// <param name="angle">The angle in radians, counter-clockwise looking down the axis.</param>
        /// <returns>The rotation.</returns>
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float half = angle * 0.5f;
            float sin = (float)global::System.Math.Sin(half);
            return new Quaternion(axis.X * sin, axis.Y * sin, axis.Z * sin, (float)global::System.Math.Cos(half));
        }

        /// <summary>
        /// A rotation from Euler angles, applied as roll around Z, then pitch around X, then yaw
        /// around Y. <see cref="ToEuler"/> gives the angles back as (pitch, yaw, roll).
        /// </summary>
        /// <param name="yaw">The angle around Y, in radians.</param>
        /// <param name="pitch">The angle around X, in radians.</param>
        /// <param name="roll">The angle around Z, in radians.</param>
        /// <returns>The rotation.</returns>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sr = (float)global::System.Math.Sin(roll * 0.5f), cr = (float)global::System.Math.Cos(roll * 0.5f);
            float sp = (float)global::System.Math.Sin(pitch * 0.5f), cp = (float)global::System.Math.Cos(pitch * 0.5f);
            float sy = (float)global::System.Math.Sin(yaw * 0.5f), cy = (float)global::System.Math.Cos(yaw * 0.5f);
            return new Quaternion(
                (cy * sp * cr) + (sy * cp * sr),
                (sy * cp * cr) - (cy * sp * sr),
                (cy * cp * sr) - (sy * sp * cr),
                (cy * cp * cr) + (sy * sp * sr));
        }

        /// <summary>
        /// The Euler angles of a rotation, as (X = pitch, Y = yaw, Z = roll) in radians, so that
        /// <c>CreateFromYawPitchRoll(e.Y, e.X, e.Z)</c> gives the same rotation back.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <returns>The Euler angles.</returns>
        public static Vector3 ToEuler(Quaternion rotation)
        {
            Matrix m;
            Matrix.CreateFromQuaternion(ref rotation, out m);

            Vector3 result;
            if (m.M32 > 0.99999f || m.M32 < -0.99999f)
            {
                // Pitch at +-90 degrees: roll and yaw turn around the same axis, so roll is 0.
                result.X = m.M32 > 0f ? -MathHelper.PiOver2 : MathHelper.PiOver2;
                result.Y = (float)global::System.Math.Atan2(-m.M13, m.M11);
                result.Z = 0f;
            }
            else
            {
                result.X = (float)global::System.Math.Asin(-m.M32);
                result.Y = (float)global::System.Math.Atan2(m.M31, m.M33);
                result.Z = (float)global::System.Math.Atan2(m.M12, m.M22);
            }

            return result;
        }

        /// <summary>
        /// The inverse rotation.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <returns>The inverse.</returns>
        public static Quaternion Inverse(Quaternion rotation)
        {
            float lengthSquared = (rotation.X * rotation.X) + (rotation.Y * rotation.Y) + (rotation.Z * rotation.Z) + (rotation.W * rotation.W);
            float inv = 1f / lengthSquared;
            return new Quaternion(-rotation.X * inv, -rotation.Y * inv, -rotation.Z * inv, rotation.W * inv);
        }

        /// <summary>
        /// The product of two rotations: <paramref name="value2"/> first, then <paramref name="value1"/>.
        /// </summary>
        /// <param name="value1">The rotation applied second.</param>
        /// <param name="value2">The rotation applied first.</param>
        /// <returns>The product.</returns>
        public static Quaternion Multiply(Quaternion value1, Quaternion value2)
        {
            return new Quaternion(
                (value1.W * value2.X) + (value1.X * value2.W) + (value1.Y * value2.Z) - (value1.Z * value2.Y),
                (value1.W * value2.Y) + (value1.Y * value2.W) + (value1.Z * value2.X) - (value1.X * value2.Z),
                (value1.W * value2.Z) + (value1.Z * value2.W) + (value1.X * value2.Y) - (value1.Y * value2.X),
                (value1.W * value2.W) - (value1.X * value2.X) - (value1.Y * value2.Y) - (value1.Z * value2.Z));
        }

        /// <summary>
        /// The inverse of this rotation.
        /// </summary>
        /// <returns>The inverse.</returns>
        public Quaternion Inverse()
        {
            return Inverse(this);
        }

        /// <inheritdoc />
        public bool Equals(Quaternion other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z && this.W == other.W;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Quaternion other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.X.GetHashCode() ^ (this.Y.GetHashCode() * 397) ^ (this.Z.GetHashCode() * 7919) ^ (this.W.GetHashCode() * 104729);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{X:{0} Y:{1} Z:{2} W:{3}}}", this.X, this.Y, this.Z, this.W);

        /// <summary>The product: the right rotation first, then the left one.</summary>
        public static Quaternion operator *(Quaternion value1, Quaternion value2) => Multiply(value1, value2);

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Quaternion value1, Quaternion value2) => value1.Equals(value2);

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Quaternion value1, Quaternion value2) => !value1.Equals(value2);
    }
}
