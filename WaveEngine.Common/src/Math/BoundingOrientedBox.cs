using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A box given by its centre, half size on each of its own axes and orientation.
    /// </summary>
    [DataContract]
    public struct BoundingOrientedBox
    {
        /// <summary>
        /// The centre.
        /// </summary>
        [DataMember]
        public Vector3 Center;

        /// <summary>
        /// Half the size of the box along each of its axes.
        /// </summary>
        [DataMember]
        public Vector3 HalfExtent;

        /// <summary>
        /// The rotation of the box axes.
        /// </summary>
        [DataMember]
        public Quaternion Orientation;

        /// <summary>
        /// The oriented box equal to an axis-aligned box.
        /// </summary>
        /// <param name="box">The axis-aligned box.</param>
        /// <returns>The oriented box, with no rotation.</returns>
        public static BoundingOrientedBox CreateFromBoundingBox(BoundingBox box)
        {
            BoundingOrientedBox result;
            result.Center = box.Center;
            result.HalfExtent = box.HalfExtent;
            result.Orientation = Quaternion.Identity;
            return result;
        }

        /// <summary>
        /// Writes the eight corners from <paramref name="startIndex"/> on. In box axes, 0 to 3 go
        /// round the face at +Z and 4 to 7 round the face at -Z, corner i over corner i + 4:
        /// (-,-,+), (+,-,+), (+,+,+), (-,+,+), then the same at -Z.
        /// </summary>
        /// <param name="corners">The array written to.</param>
        /// <param name="startIndex">The index of the first corner.</param>
        public void GetCorners(Vector3[] corners, int startIndex)
        {
            for (int i = 0; i < 8; i++)
            {
                Vector3 offset = new Vector3(
                    (i == 1 || i == 2 || i == 5 || i == 6) ? this.HalfExtent.X : -this.HalfExtent.X,
                    (i == 2 || i == 3 || i == 6 || i == 7) ? this.HalfExtent.Y : -this.HalfExtent.Y,
                    i < 4 ? this.HalfExtent.Z : -this.HalfExtent.Z);
                Vector3.Transform(ref offset, ref this.Orientation, out Vector3 rotated);
                corners[startIndex + i] = this.Center + rotated;
            }
        }

        /// <summary>
        /// The distance along a ray to where it enters this box.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <returns>The distance, 0 when the ray starts inside, or null when the ray misses.</returns>
        public float? Intersects(ref Ray ray)
        {
            // Into box space, where the box is axis-aligned at the origin.
            Quaternion inverse = Quaternion.Inverse(this.Orientation);
            Vector3 origin = Vector3.Transform(ray.Position - this.Center, inverse);
            Vector3 direction = Vector3.Transform(ray.Direction, inverse);

            float tMin = 0f;
            float tMax = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                float extent = this.HalfExtent[axis];
                if (global::System.Math.Abs(d) < 1e-8f)
                {
                    if (o < -extent || o > extent)
                    {
                        return null;
                    }
                }
                else
                {
                    float t1 = (-extent - o) / d;
                    float t2 = (extent - o) / d;
                    if (t1 > t2)
                    {
                        float swap = t1;
                        t1 = t2;
                        t2 = swap;
                    }

                    tMin = global::System.Math.Max(tMin, t1);
                    tMax = global::System.Math.Min(tMax, t2);
                    if (tMin > tMax)
                    {
                        return null;
                    }
                }
            }

            return tMin;
        }
    }
}
