using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A plane: the points p with Dot(Normal, p) + D = 0. The normal points to the front side.
    /// </summary>
    [DataContract]
    public struct Plane
    {
        /// <summary>
        /// The normal, of length one.
        /// </summary>
        [DataMember]
        public Vector3 Normal;

        /// <summary>
        /// The signed distance from the plane to the origin, along the normal.
        /// </summary>
        [DataMember]
        public float D;

        /// <summary>
        /// Where a sphere lies against this plane.
        /// </summary>
        /// <param name="sphere">The sphere.</param>
        /// <returns>Front or Back when the sphere is wholly on that side, else Intersecting.</returns>
        public PlaneIntersectionType Intersects(BoundingSphere sphere)
        {
            float distance = Vector3.Dot(this.Normal, sphere.Center) + this.D;
            if (distance > sphere.Radius)
            {
                return PlaneIntersectionType.Front;
            }

            if (distance < -sphere.Radius)
            {
                return PlaneIntersectionType.Back;
            }

            return PlaneIntersectionType.Intersecting;
        }
    }
}
