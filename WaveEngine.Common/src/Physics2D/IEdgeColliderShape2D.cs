/*
 * An edge shape built from vertices, with a second overload that also takes scale, center and
 * angle. Normals is exposed next to Vertices.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface IEdgeColliderShape2D : IColliderShape2D
    {
        Vector2[] Vertices { get; }

        Vector2[] Normals { get; }

        void SetShapeFromVertices(Vector2[] vertices);

        void SetShapeFromVertices(Vector2[] vertices, Vector2 scale, Vector2 center, float angle);
    }
}
