using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A half line from a position along a direction.
    /// </summary>
    [DataContract]
    public struct Ray
    {
        /// <summary>
        /// The start point.
        /// </summary>
        [DataMember]
        public Vector3 Position;

        /// <summary>
        /// The direction, of length one for distances to be in world units.
        /// </summary>
        [DataMember]
        public Vector3 Direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ray"/> struct.
        /// </summary>
        /// <param name="position">The start point.</param>
        /// <param name="direction">The direction.</param>
        public Ray(Vector3 position, Vector3 direction)
        {
            this.Position = position;
            this.Direction = direction;
        }

        /// <summary>
        /// The point at a distance along the ray.
        /// </summary>
        /// <param name="distance">The distance, in units of the direction's length.</param>
        /// <returns>Position + Direction * distance.</returns>
        public Vector3 GetPoint(float distance)
        {
            return this.Position + (this.Direction * distance);
        }

        /// <summary>
        /// The point at a distance along the ray.
        /// </summary>
        /// <param name="distance">The distance, in units of the direction's length.</param>
        /// <param name="result">Position + Direction * distance.</param>
        public void GetPoint(float distance, ref Vector3 result)
        {
            result.X = this.Position.X + (this.Direction.X * distance);
            result.Y = this.Position.Y + (this.Direction.Y * distance);
            result.Z = this.Position.Z + (this.Direction.Z * distance);
        }

        /// <summary>
        /// The point where the line of this ray crosses the plane Z = <paramref name="z"/>. A ray
        /// parallel to that plane gives non-finite values.
        /// </summary>
        /// <param name="z">The Z of the plane.</param>
        /// <param name="result">The crossing point.</param>
        public void IntersectionZPlane(float z, out Vector3 result)
        {
            float distance = (z - this.Position.Z) / this.Direction.Z;
            result.X = this.Position.X + (this.Direction.X * distance);
            result.Y = this.Position.Y + (this.Direction.Y * distance);
            result.Z = z;
        }
    }
}
