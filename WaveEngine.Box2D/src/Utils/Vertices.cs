using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Box2D.Utils
{
    /// <summary>
    /// An ordered list of polygon vertices.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vertices"/> class, empty.
        /// </summary>
        public Vertices()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vertices"/> class with a copy of the given
        /// vertices.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        public Vertices(IEnumerable<Vector2> vertices)
            : base(vertices)
        {
        }

        /// <summary>
        /// Gets the signed area of the closed outline: positive when it winds counter-clockwise
        /// (with Y up).
        /// </summary>
        /// <returns>The signed area.</returns>
        internal float SignedArea()
        {
            float area = 0;
            for (int i = 0; i < this.Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % this.Count];
                area += (a.X * b.Y) - (b.X * a.Y);
            }

            return area / 2;
        }
    }
}
