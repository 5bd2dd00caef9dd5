using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A three-component vector of floats. The engine is right-handed: +Y is up and the camera
    /// looks down -Z.
    /// </summary>
    [DataContract]
    public struct Vector3 : IEquatable<Vector3>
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
        /// Initializes a new instance of the <see cref="Vector3"/> struct.
        /// </summary>
        /// <param name="x">The X component.</param>
        /// <param name="y">The Y component.</param>
        /// <param name="z">The Z component.</param>
        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3"/> struct with all components set to one value.
        /// </summary>
        /// <param name="value">The value of X, Y and Z.</param>
        public Vector3(float value)
        {
            this.X = value;
            this.Y = value;
            this.Z = value;
        }

        /// <summary>
        /// Gets the vector (0, 0, 0).
        /// </summary>
        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        /// <summary>
        /// Gets the vector (1, 1, 1).
        /// </summary>
        public static Vector3 One => new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Gets the vector (1, 0, 0).
        /// </summary>
        public static Vector3 UnitX => new Vector3(1f, 0f, 0f);

        /// <summary>
        /// Gets the vector (0, 1, 0).
        /// </summary>
        public static Vector3 UnitY => new Vector3(0f, 1f, 0f);

        /// <summary>
        /// Gets the vector (0, 0, 1).
        /// </summary>
        public static Vector3 UnitZ => new Vector3(0f, 0f, 1f);

        /// <summary>
        /// Gets the up direction (0, 1, 0).
        /// </summary>
        public static Vector3 Up => new Vector3(0f, 1f, 0f);

        /// <summary>
        /// Gets the down direction (0, -1, 0).
        /// </summary>
        public static Vector3 Down => new Vector3(0f, -1f, 0f);

        /// <summary>
        /// Gets a component by index: 0 is X, 1 is Y, 2 is Z.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The component.</returns>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return this.X;
                    case 1:
                        return this.Y;
                    case 2:
                        return this.Z;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        /// <summary>
        /// The cross product of two vectors (right-handed).
        /// </summary>
        /// <param name="vector1">The first vector.</param>
        /// <param name="vector2">The second vector.</param>
        /// <returns>The cross product.</returns>
        public static Vector3 Cross(Vector3 vector1, Vector3 vector2)
        {
            Cross(ref vector1, ref vector2, out Vector3 result);
            return result;
        }

        /// <summary>
        /// The cross product of two vectors (right-handed).
        /// </summary>
        /// <param name="vector1">The first vector.</param>
        /// <param name="vector2">The second vector.</param>
        /// <param name="result">The cross product.</param>
        public static void Cross(ref Vector3 vector1, ref Vector3 vector2, out Vector3 result)
        {
            float x = (vector1.Y * vector2.Z) - (vector1.Z * vector2.Y);
            float y = (vector1.Z * vector2.X) - (vector1.X * vector2.Z);
            float z = (vector1.X * vector2.Y) - (vector1.Y * vector2.X);
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// The distance between two points.
        /// </summary>
        /// <param name="value1">The first point.</param>
        /// <param name="value2">The second point.</param>
        /// <returns>The distance.</returns>
        public static float Distance(Vector3 value1, Vector3 value2) => (value1 - value2).Length();

        /// <summary>
        /// The dot product of two vectors.
        /// </summary>
        /// <param name="vector1">The first vector.</param>
        /// <param name="vector2">The second vector.</param>
        /// <returns>The dot product.</returns>
        public static float Dot(Vector3 vector1, Vector3 vector2)
        {
            return (vector1.X * vector2.X) + (vector1.Y * vector2.Y) + (vector1.Z * vector2.Z);
        }

        /// <summary>
        /// Linear interpolation between two vectors.
        /// </summary>
        /// <param name="value1">The vector at amount 0.</param>
        /// <param name="value2">The vector at amount 1.</param>
        /// <param name="amount">The weight of value2.</param>
        /// <param name="result">The interpolated vector.</param>
        public static void Lerp(ref Vector3 value1, ref Vector3 value2, float amount, out Vector3 result)
        {
            result.X = value1.X + ((value2.X - value1.X) * amount);
            result.Y = value1.Y + ((value2.Y - value1.Y) * amount);
            result.Z = value1.Z + ((value2.Z - value1.Z) * amount);
        }

        /// <summary>
        /// Scales a vector.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="scale">The factor.</param>
        /// <param name="result">The scaled vector.</param>
        public static void Multiply(ref Vector3 value, float scale, out Vector3 result)
        {
            result.X = value.X * scale;
            result.Y = value.Y * scale;
            result.Z = value.Z * scale;
        }

        /// <summary>
        /// Returns a unit vector with the direction of the given one.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <returns>The normalized vector.</returns>
        public static Vector3 Normalize(Vector3 value)
        {
            value.Normalize();
            return value;
        }

        /// <summary>
        /// Transforms a point by a matrix (w = 1, row vector times matrix).
        /// </summary>
        /// <param name="position">The point.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns>The transformed point.</returns>
        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            Transform(ref position, ref matrix, out Vector3 result);
            return result;
        }

        /// <summary>
        /// Transforms a point by a matrix (w = 1, row vector times matrix). The W of the result is
        /// dropped, with no perspective division.
        /// </summary>
        /// <param name="position">The point.</param>
        /// <param name="matrix">The matrix.</param>
        /// <param name="result">The transformed point.</param>
        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x = (position.X * matrix.M11) + (position.Y * matrix.M21) + (position.Z * matrix.M31) + matrix.M41;
            float y = (position.X * matrix.M12) + (position.Y * matrix.M22) + (position.Z * matrix.M32) + matrix.M42;
            float z = (position.X * matrix.M13) + (position.Y * matrix.M23) + (position.Z * matrix.M33) + matrix.M43;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// Rotates a vector by a quaternion.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="rotation">The rotation.</param>
        /// <returns>The rotated vector.</returns>
        public static Vector3 Transform(Vector3 value, Quaternion rotation)
        {
            Transform(ref value, ref rotation, out Vector3 result);
            return result;
        }

        /// <summary>
        /// Rotates a vector by a quaternion.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="result">The rotated vector.</param>
        public static void Transform(ref Vector3 value, ref Quaternion rotation, out Vector3 result)
        {
            // v' = v + 2w(q x v) + 2(q x (q x v)), with q the vector part.
            float tx = 2f * ((rotation.Y * value.Z) - (rotation.Z * value.Y));
            float ty = 2f * ((rotation.Z * value.X) - (rotation.X * value.Z));
            float tz = 2f * ((rotation.X * value.Y) - (rotation.Y * value.X));
            float x = value.X + (rotation.W * tx) + ((rotation.Y * tz) - (rotation.Z * ty));
            float y = value.Y + (rotation.W * ty) + ((rotation.Z * tx) - (rotation.X * tz));
            float z = value.Z + (rotation.W * tz) + ((rotation.X * ty) - (rotation.Y * tx));
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// Transforms a direction by a matrix, leaving out the translation.
        /// </summary>
        /// <param name="normal">The direction.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns>The transformed direction.</returns>
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
        {
            return new Vector3(
                (normal.X * matrix.M11) + (normal.Y * matrix.M21) + (normal.Z * matrix.M31),
                (normal.X * matrix.M12) + (normal.Y * matrix.M22) + (normal.Z * matrix.M32),
                (normal.X * matrix.M13) + (normal.Y * matrix.M23) + (normal.Z * matrix.M33));
        }

        /// <summary>
        /// The length of the vector.
        /// </summary>
        /// <returns>The length.</returns>
        public float Length()
        {
            return (float)global::System.Math.Sqrt(this.LengthSquared());
        }

        /// <summary>
        /// The squared length of the vector.
        /// </summary>
        /// <returns>The squared length.</returns>
        public float LengthSquared()
        {
            return (this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z);
        }

        /// <summary>
        /// Scales this vector to length one. A zero vector is left as it is.
        /// </summary>
        public void Normalize()
        {
            float length = this.Length();
            if (length != 0f)
            {
                float inv = 1f / length;
                this.X *= inv;
                this.Y *= inv;
                this.Z *= inv;
            }
        }

        /// <summary>
        /// The X and Y components.
        /// </summary>
        /// <returns>The 2D vector.</returns>
        public Vector2 ToVector2()
        {
            return new Vector2(this.X, this.Y);
        }

        /// <summary>
        /// The X and Y components.
        /// </summary>
        /// <param name="result">The 2D vector.</param>
        public void ToVector2(out Vector2 result)
        {
            result.X = this.X;
            result.Y = this.Y;
        }

        /// <inheritdoc />
        public bool Equals(Vector3 other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Vector3 other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.X.GetHashCode() ^ (this.Y.GetHashCode() * 397) ^ (this.Z.GetHashCode() * 7919);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{X:{0} Y:{1} Z:{2}}}", this.X, this.Y, this.Z);

        /// <summary>Component-wise sum.</summary>
        public static Vector3 operator +(Vector3 value1, Vector3 value2) => new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);

        /// <summary>Component-wise difference.</summary>
        public static Vector3 operator -(Vector3 value1, Vector3 value2) => new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);

        /// <summary>Negation.</summary>
        public static Vector3 operator -(Vector3 value) => new Vector3(-value.X, -value.Y, -value.Z);

        /// <summary>Component-wise product.</summary>
        public static Vector3 operator *(Vector3 value1, Vector3 value2) => new Vector3(value1.X * value2.X, value1.Y * value2.Y, value1.Z * value2.Z);

        /// <summary>Scaling.</summary>
        public static Vector3 operator *(Vector3 value, float scale) => new Vector3(value.X * scale, value.Y * scale, value.Z * scale);

        /// <summary>Scaling.</summary>
        public static Vector3 operator *(float scale, Vector3 value) => new Vector3(value.X * scale, value.Y * scale, value.Z * scale);

        /// <summary>Component-wise quotient.</summary>
        public static Vector3 operator /(Vector3 value1, Vector3 value2) => new Vector3(value1.X / value2.X, value1.Y / value2.Y, value1.Z / value2.Z);

        /// <summary>Division by a scalar.</summary>
        public static Vector3 operator /(Vector3 value, float divider) => new Vector3(value.X / divider, value.Y / divider, value.Z / divider);

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Vector3 value1, Vector3 value2) => value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Vector3 value1, Vector3 value2) => !(value1 == value2);
    }
}
