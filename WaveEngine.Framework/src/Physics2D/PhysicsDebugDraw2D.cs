using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// A helper class to draw the physics debug
    /// </summary>
    public class PhysicsDebugDraw2D : ISimulationDebugDraw2D
    {
        private RenderManager renderManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicsDebugDraw2D"/> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public PhysicsDebugDraw2D(RenderManager renderManager)
        {
            this.renderManager = renderManager;
        }

        /// <summary>
        /// Draws a circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        public void DrawCircle(Vector2 center, float radius, Color color)
        {
            // Every draw call does nothing when the render manager has no LineBatch2D.
            if (this.renderManager.LineBatch2D != null)
            {
                this.renderManager.LineBatch2D.DrawCircle(ref center, radius, ref color, 1f);
            }
        }

        /// <summary>
        /// Draws a polygon.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="color">The color.</param>
        public void DrawPolygon(Vector2[] vertices, Color color)
        {
            this.DrawPolygonInternal(vertices, color);
        }

        /// <summary>
        /// Draws a segment.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="color">The color.</param>
        public void DrawSegment(Vector2 p1, Vector2 p2, Color color)
        {
            this.DrawSegmentInternal(p1, p2, ref color);
        }

        /// <summary>
        /// Draws a solid circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="color">The color.</param>
        public void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color)
        {
            if (this.renderManager.LineBatch2D != null)
            {
                this.renderManager.LineBatch2D.DrawCircle(ref center, radius, ref color, 1f);
                // The radius line shows the body's rotation; axis is expected to be a unit vector.
                this.renderManager.LineBatch2D.DrawLine(center, center + axis * radius, color, 1f);
            }
        }

        /// <summary>
        /// Draws a solid polygon.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="color">The color.</param>
        public void DrawSolidPolygon(Vector2[] vertices, Color color)
        {
            // Solid polygons are drawn only as outlines, the same as plain polygons.
            this.DrawPolygonInternal(vertices, color);
        }

        /// <summary>
        /// Draws the transform.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="angle">The angle.</param>
        public void DrawTransform(Vector2 position, float angle)
        {
            if (this.renderManager.LineBatch2D != null)
            {
                Color color = Color.White;
                // Only a point is drawn; the angle is not used.
                this.renderManager.LineBatch2D.DrawPoint(ref position, 10, ref color, 0);
            }
        }

        private void DrawPolygonInternal(Vector2[] vertices, Color color)
        {
            // Edges join each vertex to the next, and the last edge closes the loop. An empty
            // array throws, because index Length-1 is -1.
            for (int i = 0; i < vertices.Length - 1; i++)
            {
                this.DrawSegmentInternal(vertices[i], vertices[i + 1], ref color);
            }

            this.DrawSegmentInternal(vertices[vertices.Length - 1], vertices[0], ref color);
        }

        private void DrawSegmentInternal(Vector2 p1, Vector2 p2, ref Color color)
        {
            if (this.renderManager.LineBatch2D != null)
            {
                this.renderManager.LineBatch2D.DrawLine(ref p1, ref p2, ref color, 0);
            }
        }
    }
}
