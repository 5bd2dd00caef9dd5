/*
 * Holds an outline of vertices plus optional hole outlines. Transform applies a matrix to the
 * outline in place and replaces each hole with a transformed copy.
 */
using System.Collections.Generic;
using WaveEngine.Box2D.Utils;
using WaveEngine.Common.Math;

namespace WaveEngine.Box2D.TextureTools
{
    /// <summary>
    /// Contains vertices and holes of a given image.
    /// </summary>
    public class DetectedVertices : Vertices
    {
        /// <summary>
        /// May be null; Transform skips it then.
        /// </summary>
        private List<Vertices> holes;

        /// <summary>
        /// List of holes.
        /// </summary>
        public List<Vertices> Holes
        {
            get { return holes; }
            set
            {
                holes = value;
            }
        }

        public DetectedVertices()
        {
        }

        public DetectedVertices(Vertices vertices)
            : base(vertices)
        {
        }

        /// <summary>
        /// The outline's own vertices are overwritten in place. Each hole is turned into an array,
        /// transformed in place, and then replaced in the list by a new Vertices built from that
        /// array.
        /// </summary>
        public void Transform(Matrix transform)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = Vector2.Transform(this[i], transform);
            }

            Vector2[] holeParsedData = null;
            if (holes != null && holes.Count > 0)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    holeParsedData = holes[i].ToArray();

                    Vector2.Transform(holeParsedData, ref transform, holeParsedData);
                    holes[i] = new Vertices(holeParsedData);
                }
            }
        }
    }
}
