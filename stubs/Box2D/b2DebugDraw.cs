// Stand-in for the Box2D engine's debug drawing callbacks (b2DebugDraw, b2Draw) as the native
// Box2D binding exposes them to WaveEngine.Box2D. b2World.DrawDebugData draws the bodies,
// joints and bounds it holds through these callbacks.
using WaveEngine.Common.Physics2D;

namespace Box2D
{
    /// <summary>
    /// The draw object a world is given; it stands for the native side of a b2DebugDraw.
    /// </summary>
    public class b2Draw
    {
        internal b2Draw()
        {
        }
    }

    /// <summary>
    /// Receives the debug drawing of a world. The world draws through the instance that is in
    /// Instance during DrawDebugData, provided it was given a draw object with SetDebugDraw.
    /// </summary>
    public abstract class b2DebugDraw
    {
        protected b2DebugDraw()
        {
            this.B2Draw = new b2Draw();
        }

        /// <summary>
        /// Gets or sets the instance that receives the drawing of the world being drawn.
        /// </summary>
        public static b2DebugDraw Instance { get; set; }

        /// <summary>
        /// Gets the object to hand to b2World.SetDebugDraw.
        /// </summary>
        public b2Draw B2Draw { get; }

        /// <summary>
        /// Gets or sets what is drawn: shapes, joints, bounds, contact pairs, centers of mass.
        /// </summary>
        public DebugDrawFlags Flags { get; set; }

        public abstract void DrawCircle(b2Vec2 center, float radius, b2Color color);

        public abstract void DrawSolidCircle(b2Vec2 center, float radius, b2Vec2 axis, b2Color color);

        public abstract void DrawPolygon(b2Vec2[] vertices, int vertexCount, b2Color color);

        public abstract void DrawSolidPolygon(b2Vec2[] vertices, int vertexCount, b2Color color);

        public abstract void DrawSegment(b2Vec2 p1, b2Vec2 p2, b2Color color);

        public abstract void DrawTransform(b2Transform xf);
    }
}
