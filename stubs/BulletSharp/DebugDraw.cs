// Stand-in for the BulletSharp binding's debug drawing callbacks (DebugDraw) that
// WaveEngine.Bullet derives from. CollisionWorld.DebugDrawWorld draws the objects, bounds and
// constraints it holds through these callbacks.
using WaveEngine.Common.Math;

namespace BulletSharp
{
    /// <summary>
    /// Receives the debug drawing of a world. The world draws through the instance that is in
    /// Instance during DebugDrawWorld, provided it was given a drawer.
    /// </summary>
    public abstract class DebugDraw
    {
        /// <summary>
        /// Gets or sets the instance that receives the drawing of the world being drawn.
        /// </summary>
        public static DebugDraw Instance { get; set; }

        /// <summary>
        /// Gets or sets what is drawn.
        /// </summary>
        public abstract DebugDrawModes DebugMode { get; set; }

        public abstract void Draw3dText(ref Vector3 location, string textString);

        public abstract void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color);

        public abstract void DrawSphere(float radius, ref Matrix transform, ref Vector3 color);

        public abstract void ReportErrorWarning(string warningString);
    }
}
