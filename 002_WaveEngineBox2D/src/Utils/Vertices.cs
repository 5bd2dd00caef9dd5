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
    }
}
