using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// A debug draw implementation for Box2D.
    /// </summary>
    internal class Box2DDebugDraw : global::Box2D.b2DebugDraw
    {
        private Box2DSimulation simulation;

        /// <summary>
        /// The implementation instance reference.
        /// </summary>
        public ISimulationDebugDraw2D ImplementationInstance;

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get
            {
                // The draw overrides call ImplementationInstance without a null check, so it must
                // be assigned whenever Box2D can call them. IsActive reports whether it is.
                return this.ImplementationInstance != null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DDebugDraw"/> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        public Box2DDebugDraw(Box2DSimulation simulation)
        {
            this.simulation = simulation;
        }

        /// <summary>
        /// Draw a closed circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        public override void DrawCircle(global::Box2D.b2Vec2 center, float radius, global::Box2D.b2Color color)
        {
            // The radius is a length and is scaled like the center; the color needs no scale.
            this.ImplementationInstance.DrawCircle(
                Box2DConverters.ToWave(center, this.simulation.WorldScale),
                Box2DConverters.ToWave(radius, this.simulation.WorldScale),
                Box2DConverters.ToWave(color));
        }

        /// <summary>
        /// Draw a solid closed circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="color">The color.</param>
        public override void DrawSolidCircle(global::Box2D.b2Vec2 center, float radius, global::Box2D.b2Vec2 axis, global::Box2D.b2Color color)
        {
            // The axis is a direction, so it is converted without WorldScale.
            this.ImplementationInstance.DrawSolidCircle(
                Box2DConverters.ToWave(center, this.simulation.WorldScale),
                Box2DConverters.ToWave(radius, this.simulation.WorldScale),
                Box2DConverters.ToWave(axis),
                Box2DConverters.ToWave(color));
        }

        /// <summary>
        /// Draw a closed polygon provided in CCW order.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="vertexCount">The vertex count.</param>
        /// <param name="color">The color.</param>
        public override void DrawPolygon(global::Box2D.b2Vec2[] vertices, int vertexCount, global::Box2D.b2Color color)
        {
            // The array is sized from vertexCount and only that many entries are read, so any
            // extra entries in vertices are ignored.
            Vector2[] verts = new Vector2[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                verts[i] = Box2DConverters.ToWave(vertices[i], this.simulation.WorldScale);
            }

            this.ImplementationInstance.DrawPolygon(verts, Box2DConverters.ToWave(color));
        }

        /// <summary>
        /// Draw a solid closed polygon provided in CCW order.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="vertexCount">The vertex count.</param>
        /// <param name="color">The color.</param>
        public override void DrawSolidPolygon(global::Box2D.b2Vec2[] vertices, int vertexCount, global::Box2D.b2Color color)
        {
            Vector2[] verts = new Vector2[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                verts[i] = Box2DConverters.ToWave(vertices[i], this.simulation.WorldScale);
            }

            this.ImplementationInstance.DrawSolidPolygon(verts, Box2DConverters.ToWave(color));
        }

        /// <summary>
        /// Draw a line segment.
        /// </summary>
        /// <param name="p1">The start of the segment.</param>
        /// <param name="p2">The end of the segment.</param>
        /// <param name="color">The color.</param>
        public override void DrawSegment(global::Box2D.b2Vec2 p1, global::Box2D.b2Vec2 p2, global::Box2D.b2Color color)
        {
            Vector2 start = Box2DConverters.ToWave(p1, this.simulation.WorldScale);
            Vector2 end = Box2DConverters.ToWave(p2, this.simulation.WorldScale);

            this.ImplementationInstance.DrawSegment(start, end, Box2DConverters.ToWave(color));
        }

        /// <summary>
        /// Draw a Box2D transform.
        /// </summary>
        /// <param name="xf">The transform.</param>
        public override void DrawTransform(global::Box2D.b2Transform xf)
        {
            Vector2 position = Box2DConverters.ToWave(xf.p, this.simulation.WorldScale);
            // Only the position is scaled; the rotation is passed on as an angle in radians.
            this.ImplementationInstance.DrawTransform(position, xf.q.GetAngle());
        }
    }
}
