using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A two-component vector of floats.
    /// </summary>
    [DataContract]
    public struct Vector2 : IEquatable<Vector2>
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
        /// Initializes a new instance of the <see cref="Vector2"/> struct.
        /// </summary>
        /// <param name="x">The X component.</param>
        /// <param name="y">The Y component.</param>
        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector2"/> struct with both components set to one value.
        /// </summary>
        /// <param name="value">The value of X and Y.</param>
        public Vector2(float value)
        {
            this.X = value;
            this.Y = value;
        }

        /// <summary>
        /// Gets the vector (0, 0).
        /// </summary>
        public static Vector2 Zero => new Vector2(0f, 0f);

        /// <summary>
        /// Gets the vector (1, 1).
        /// </summary>
        public static Vector2 One => new Vector2(1f, 1f);

        /// <summary>
        /// Gets the vector (0.5, 0.5), the middle of a unit area, as used for origins and vanishing points.
        /// </summary>
        public static Vector2 Center => new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Gets the vector (1, 0).
        /// </summary>
        public static Vector2 UnitX => new Vector2(1f, 0f);

        /// <summary>
        /// Gets the vector (0, 1).
        /// </summary>
        public static Vector2 UnitY => new Vector2(0f, 1f);

        /// <summary>
        /// Adds two vectors.
        /// </summary>
        /// <param name="value1">The first vector.</param>
        /// <param name="value2">The second vector.</param>
        /// <returns>The sum.</returns>
        public static Vector2 Add(Vector2 value1, Vector2 value2) => value1 + value2;

        /// <summary>
        /// Subtracts the second vector from the first.
        /// </summary>
        /// <param name="value1">The first vector.</param>
        /// <param name="value2">The second vector.</param>
        /// <returns>The difference.</returns>
        public static Vector2 Subtract(Vector2 value1, Vector2 value2) => value1 - value2;

        /// <summary>
        /// Multiplies two vectors component by component.
        /// </summary>
        /// <param name="value1">The first vector.</param>
        /// <param name="value2">The second vector.</param>
        /// <returns>The product.</returns>
        public static Vector2 Multiply(Vector2 value1, Vector2 value2) => value1 * value2;

        /// <summary>
        /// Scales a vector.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="scale">The factor.</param>
        /// <returns>The scaled vector.</returns>
        public static Vector2 Multiply(Vector2 value, float scale) => value * scale;

        /// <summary>
        /// Scales a vector.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="scale">The factor.</param>
        /// <param name="result">The scaled vector.</param>
        public static void Multiply(ref Vector2 value, float scale, out Vector2 result)
        {
            result.X = value.X * scale;
            result.Y = value.Y * scale;
        }

        /// <summary>
        /// Divides two vectors component by component.
        /// </summary>
        /// <param name="value1">The dividend.</param>
        /// <param name="value2">The divisor.</param>
        /// <returns>The quotient.</returns>
        public static Vector2 Divide(Vector2 value1, Vector2 value2) => value1 / value2;

        /// <summary>
        /// Reverses the direction of a vector.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <returns>The negated vector.</returns>
        public static Vector2 Negate(Vector2 value) => -value;

        /// <summary>
        /// Returns a unit vector with the direction of the given one.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <returns>The normalized vector.</returns>
        public static Vector2 Normalize(Vector2 value)
        {
            value.Normalize();
            return value;
        }

        /// <summary>
        /// The dot product of two vectors.
        /// </summary>
        /// <param name="value1">The first vector.</param>
        /// <param name="value2">The second vector.</param>
        /// <returns>The dot product.</returns>
        public static float Dot(Vector2 value1, Vector2 value2) => (value1.X * value2.X) + (value1.Y * value2.Y);

        /// <summary>
        /// The dot product of two vectors.
        /// </summary>
        /// <param name="value1">The first vector.</param>
        /// <param name="value2">The second vector.</param>
        /// <param name="result">The dot product.</param>
        public static void Dot(ref Vector2 value1, ref Vector2 value2, out float result)
        {
            result = (value1.X * value2.X) + (value1.Y * value2.Y);
        }

        /// <summary>
        /// The distance between two points.
        /// </summary>
        /// <param name="value1">The first point.</param>
        /// <param name="value2">The second point.</param>
        /// <returns>The distance.</returns>
        public static float Distance(Vector2 value1, Vector2 value2) => (value1 - value2).Length();

        /// <summary>
        /// The signed angle, in radians within [-pi, pi], that turns <paramref name="value2"/>
        /// onto <paramref name="value1"/>; positive when the turn goes from +X towards +Y.
        /// </summary>
        /// <param name="value1">The vector turned to.</param>
        /// <param name="value2">The vector turned from.</param>
        /// <returns>The signed angle.</returns>
        public static float Angle(Vector2 value1, Vector2 value2)
        {
            float cross = (value2.X * value1.Y) - (value2.Y * value1.X);
            return (float)global::System.Math.Atan2(cross, Dot(value1, value2));
        }

        /// <summary>
        /// Rotates a vector by an angle, turning +X towards +Y for positive angles, as
        /// <see cref="Matrix.CreateRotationZ(float)"/> does.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <returns>The rotated vector.</returns>
        public static Vector2 Rotate(Vector2 value, float angle)
        {
            Rotate(ref value, angle, out Vector2 result);
            return result;
        }

        /// <summary>
        /// Rotates a vector by an angle, turning +X towards +Y for positive angles.
        /// </summary>
        /// <param name="value">The vector.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <param name="result">The rotated vector.</param>
        public static void Rotate(ref Vector2 value, float angle, out Vector2 result)
        {
            float cos = (float)global::System.Math.Cos(angle);
            float sin = (float)global::System.Math.Sin(angle);
            float x = (value.X * cos) - (value.Y * sin);
            result.Y = (value.X * sin) + (value.Y * cos);
            result.X = x;
        }

        /// <summary>
        /// Transforms a point by a matrix (z = 0, w = 1).
        /// </summary>
        /// <param name="position">The point.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns>The transformed point.</returns>
        public static Vector2 Transform(Vector2 position, Matrix matrix)
        {
            Transform(ref position, ref matrix, out Vector2 result);
            return result;
        }

        /// <summary>
        /// Transforms a point by a matrix (z = 0, w = 1).
        /// </summary>
        /// <param name="position">The point.</param>
        /// <param name="matrix">The matrix.</param>
        /// <param name="result">The transformed point.</param>
        public static void Transform(ref Vector2 position, ref Matrix matrix, out Vector2 result)
        {
            float x = (position.X * matrix.M11) + (position.Y * matrix.M21) + matrix.M41;
            result.Y = (position.X * matrix.M12) + (position.Y * matrix.M22) + matrix.M42;
            result.X = x;
        }

        /// <summary>
        /// Transforms an array of points by a matrix.
        /// </summary>
        /// <param name="sourceArray">The points.</param>
        /// <param name="matrix">The matrix.</param>
        /// <param name="destinationArray">The array that receives the points, at the same indices.</param>
        public static void Transform(Vector2[] sourceArray, ref Matrix matrix, Vector2[] destinationArray)
        {
            for (int i = 0; i < sourceArray.Length; i++)
            {
                Transform(ref sourceArray[i], ref matrix, out destinationArray[i]);
            }
        }

        /// <summary>
        /// The length of the vector.
        /// </summary>
        /// <returns>The length.</returns>
        public float Length()
        {
            return (float)global::System.Math.Sqrt((this.X * this.X) + (this.Y * this.Y));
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
            }
        }

        /// <summary>
        /// This vector with a Z of 0.
        /// </summary>
        /// <returns>The 3D vector.</returns>
        public Vector3 ToVector3()
        {
            return new Vector3(this.X, this.Y, 0f);
        }

        /// <summary>
        /// This vector with the given Z.
        /// </summary>
        /// <param name="z">The Z component.</param>
        /// <returns>The 3D vector.</returns>
        public Vector3 ToVector3(float z)
        {
            return new Vector3(this.X, this.Y, z);
        }

        /// <inheritdoc />
        public bool Equals(Vector2 other) => this.X == other.X && this.Y == other.Y;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Vector2 other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.X.GetHashCode() ^ (this.Y.GetHashCode() * 397);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{X:{0} Y:{1}}}", this.X, this.Y);

        /// <summary>Component-wise sum.</summary>
        public static Vector2 operator +(Vector2 value1, Vector2 value2) => new Vector2(value1.X + value2.X, value1.Y + value2.Y);

        /// <summary>Component-wise difference.</summary>
        public static Vector2 operator -(Vector2 value1, Vector2 value2) => new Vector2(value1.X - value2.X, value1.Y - value2.Y);

        /// <summary>Negation.</summary>
        public static Vector2 operator -(Vector2 value) => new Vector2(-value.X, -value.Y);

        /// <summary>Component-wise product.</summary>
        public static Vector2 operator *(Vector2 value1, Vector2 value2) => new Vector2(value1.X * value2.X, value1.Y * value2.Y);

        /// <summary>Scaling.</summary>
        public static Vector2 operator *(Vector2 value, float scale) => new Vector2(value.X * scale, value.Y * scale);

        /// <summary>Scaling.</summary>
        public static Vector2 operator *(float scale, Vector2 value) => new Vector2(value.X * scale, value.Y * scale);

        /// <summary>Component-wise quotient.</summary>
        public static Vector2 operator /(Vector2 value1, Vector2 value2) => new Vector2(value1.X / value2.X, value1.Y / value2.Y);

        /// <summary>Division by a scalar.</summary>
        public static Vector2 operator /(Vector2 value, float divider) => new Vector2(value.X / divider, value.Y / divider);

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Vector2 value1, Vector2 value2) => value1.X == value2.X && value1.Y == value2.Y;

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Vector2 value1, Vector2 value2) => !(value1 == value2);
    }
}
