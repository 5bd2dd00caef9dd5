using System.Collections.Generic;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// A polygon collider shape.
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Physics2D.IColliderShape2D" />
    public interface IPolygonColliderShape2D : IColliderShape2D
    {
        /// <summary>
        /// Gets the vertices.
        /// </summary>
        /// <value>
        /// The vertices.
        /// </value>
        Vector2[] Vertices { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        List<List<Vector2>> Data { get; }

        /// <summary>
        /// Gets the normals.
        /// </summary>
        /// <value>
        /// The normals.
        /// </value>
        Vector2[] Normals { get; }

        /// <summary>
        /// Sets the shape from vertices.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        void SetShapeFromVertices(Vector2[] vertices);

        /// <summary>
        /// Sets the shape from vertices.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="center">The center.</param>
        /// <param name="angle">The angle.</param>
        void SetShapeFromVertices(Vector2[] vertices, float width, float height, Vector2 scale, Vector2 center, float angle);

        /// <summary>
        /// Sets the shape from data.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="data">The data.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="center">The center.</param>
        /// <param name="angle">The angle.</param>
        void SetShapeFromData(Vector2[] vertices, List<List<Vector2>> data, float width, float height, Vector2 scale, Vector2 center, float angle);

        /// <summary>
        /// Creates a polygon from a texture with transparency.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="alphaThreshold">The alpha threshold.</param>
        /// <param name="holeDetection">if set to <c>true</c> holes are detected.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="center">The center.</param>
        /// <param name="angle">The angle.</param>
        void SetShapeFromTexture(Graphics.Texture texture, RectangleF rectangle, float alphaThreshold, bool holeDetection, Vector2 scale, Vector2 center, float angle);
    }
}
