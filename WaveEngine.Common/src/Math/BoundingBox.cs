using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// An axis-aligned box given by its least and greatest corners.
    /// </summary>
    [DataContract]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        /// <summary>
        /// The corner with the least coordinates.
        /// </summary>
        [DataMember]
        public Vector3 Min;

        /// <summary>
        /// The corner with the greatest coordinates.
        /// </summary>
        [DataMember]
        public Vector3 Max;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundingBox"/> struct.
        /// </summary>
        /// <param name="min">The corner with the least coordinates.</param>
        /// <param name="max">The corner with the greatest coordinates.</param>
        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Gets the middle of the box.
        /// </summary>
        public Vector3 Center => (this.Min + this.Max) * 0.5f;

        /// <summary>
        /// Gets half the size of the box on each axis.
        /// </summary>
        public Vector3 HalfExtent => (this.Max - this.Min) * 0.5f;

        /// <summary>
        /// The smallest box that holds both boxes.
        /// </summary>
        /// <param name="original">The first box.</param>
        /// <param name="additional">The second box.</param>
        /// <returns>The merged box.</returns>
        public static BoundingBox CreateMerged(BoundingBox original, BoundingBox additional)
        {
            return new BoundingBox(
                new Vector3(global::System.Math.Min(original.Min.X, additional.Min.X), global::System.Math.Min(original.Min.Y, additional.Min.Y), global::System.Math.Min(original.Min.Z, additional.Min.Z)),
                new Vector3(global::System.Math.Max(original.Max.X, additional.Max.X), global::System.Math.Max(original.Max.Y, additional.Max.Y), global::System.Math.Max(original.Max.Z, additional.Max.Z)));
        }

        /// <summary>
        /// The axis-aligned box that holds the given box after a transform.
        /// </summary>
        /// <param name="box">The box.</param>
        /// <param name="matrix">The transform.</param>
        /// <returns>The box around the eight transformed corners.</returns>
        public static BoundingBox Transform(BoundingBox box, Matrix matrix)
        {
            Vector3[] corners = new Vector3[8];
            box.GetCorners(corners);
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            for (int i = 0; i < corners.Length; i++)
            {
                Vector3.Transform(ref corners[i], ref matrix, out Vector3 p);
                min = new Vector3(global::System.Math.Min(min.X, p.X), global::System.Math.Min(min.Y, p.Y), global::System.Math.Min(min.Z, p.Z));
                max = new Vector3(global::System.Math.Max(max.X, p.X), global::System.Math.Max(max.Y, p.Y), global::System.Math.Max(max.Z, p.Z));
            }

            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Writes the eight corners: 0 to 3 go round the face at Max.Z, 4 to 7 round the face at
        /// Min.Z in the same order, so corner i and i + 4 share an edge.
        /// </summary>
        /// <param name="corners">An array of at least eight elements.</param>
        public void GetCorners(Vector3[] corners)
        {
            corners[0] = new Vector3(this.Min.X, this.Max.Y, this.Max.Z);
            corners[1] = new Vector3(this.Max.X, this.Max.Y, this.Max.Z);
            corners[2] = new Vector3(this.Max.X, this.Min.Y, this.Max.Z);
            corners[3] = new Vector3(this.Min.X, this.Min.Y, this.Max.Z);
            corners[4] = new Vector3(this.Min.X, this.Max.Y, this.Min.Z);
            corners[5] = new Vector3(this.Max.X, this.Max.Y, this.Min.Z);
            corners[6] = new Vector3(this.Max.X, this.Min.Y, this.Min.Z);
            corners[7] = new Vector3(this.Min.X, this.Min.Y, this.Min.Z);
        }

        /// <inheritdoc />
        public bool Equals(BoundingBox other) => this.Min == other.Min && this.Max == other.Max;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is BoundingBox other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => this.Min.GetHashCode() ^ (this.Max.GetHashCode() * 397);

        /// <inheritdoc />
        public override string ToString() => string.Format("{{Min:{0} Max:{1}}}", this.Min, this.Max);
    }
}
