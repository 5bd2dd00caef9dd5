namespace WaveEngine.Common.Math
{
    /// <summary>
    /// The view volume of a view-projection matrix (row vectors, depth in [0, 1]), as six
    /// planes whose normals point outwards.
    /// </summary>
    public class BoundingFrustum
    {
        /// <summary>
        /// The planes: near, far, left, right, top, bottom.
        /// </summary>
        private readonly Plane[] planes = new Plane[6];

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundingFrustum"/> class.
        /// </summary>
        /// <param name="value">The view-projection matrix.</param>
        public BoundingFrustum(Matrix value)
        {
            // Clip space holds the points with -w <= x <= w, -w <= y <= w and 0 <= z <= w, where
            // (x, y, z, w) = (p, 1) * value; each bound gives one plane.
            this.planes[0] = MakePlane(-value.M13, -value.M23, -value.M33, -value.M43);
            this.planes[1] = MakePlane(value.M13 - value.M14, value.M23 - value.M24, value.M33 - value.M34, value.M43 - value.M44);
            this.planes[2] = MakePlane(-value.M14 - value.M11, -value.M24 - value.M21, -value.M34 - value.M31, -value.M44 - value.M41);
            this.planes[3] = MakePlane(value.M11 - value.M14, value.M21 - value.M24, value.M31 - value.M34, value.M41 - value.M44);
            this.planes[4] = MakePlane(value.M12 - value.M14, value.M22 - value.M24, value.M32 - value.M34, value.M42 - value.M44);
            this.planes[5] = MakePlane(-value.M14 - value.M12, -value.M24 - value.M22, -value.M34 - value.M32, -value.M44 - value.M42);
        }

        /// <summary>
        /// Gets the near plane; its normal points away from the view volume.
        /// </summary>
        public Plane Near => this.planes[0];

        /// <summary>
        /// The eight corners: 0 to 3 on the near plane, 4 to 7 on the far plane in the same
        /// order (top-left, top-right, bottom-right, bottom-left), so corner i and i + 4 share an
        /// edge.
        /// </summary>
        /// <returns>The corners.</returns>
        public Vector3[] GetCorners()
        {
            Plane near = this.planes[0], far = this.planes[1], left = this.planes[2], right = this.planes[3], top = this.planes[4], bottom = this.planes[5];
            return new[]
            {
                Intersection(near, left, top),
                Intersection(near, right, top),
                Intersection(near, right, bottom),
                Intersection(near, left, bottom),
                Intersection(far, left, top),
                Intersection(far, right, top),
                Intersection(far, right, bottom),
                Intersection(far, left, bottom),
            };
        }

        /// <summary>
        /// Whether a sphere touches the view volume. Spheres near a corner outside the volume but
        /// inside every plane count as touching.
        /// </summary>
        /// <param name="sphere">The sphere.</param>
        /// <returns>False when the sphere is wholly outside one of the planes.</returns>
        public bool Intersects(BoundingSphere sphere)
        {
            for (int i = 0; i < this.planes.Length; i++)
            {
                if (Vector3.Dot(this.planes[i].Normal, sphere.Center) + this.planes[i].D > sphere.Radius)
                {
                    return false;
                }
            }

            return true;
        }

        private static Plane MakePlane(float a, float b, float c, float d)
        {
            float inv = 1f / (float)global::System.Math.Sqrt((a * a) + (b * b) + (c * c));
            Plane plane;
            plane.Normal = new Vector3(a * inv, b * inv, c * inv);
            plane.D = d * inv;
            return plane;
        }

        private static Vector3 Intersection(Plane p1, Plane p2, Plane p3)
        {
            Vector3 c23 = Vector3.Cross(p2.Normal, p3.Normal);
            Vector3 c31 = Vector3.Cross(p3.Normal, p1.Normal);
            Vector3 c12 = Vector3.Cross(p1.Normal, p2.Normal);
            float denominator = Vector3.Dot(p1.Normal, c23);
            return ((c23 * -p1.D) + (c31 * -p2.D) + (c12 * -p3.D)) / denominator;
        }
    }
}
