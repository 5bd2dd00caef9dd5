/*
 * Passes the physics simulation's debug-draw callbacks to the render manager's 3D line batch, so
 * lines and circles reported by the simulation are drawn in the scene. Text and warning reports
 * are accepted and ignored.
 */
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Physics3D
{
    public class PhysicsDebugDraw3D : ISimulationDebugDraw3D
    {
        private RenderManager renderManager;

        public PhysicsDebugDraw3D(RenderManager renderManager)
        {
            this.renderManager = renderManager;
        }

        public void Draw3dText(ref Vector3 location, string textString)
        {
        }

        public void DrawLine(ref Vector3 from, ref Vector3 to, ref Color color)
        {
            this.renderManager.LineBatch3D.DrawLine(ref from, ref to, ref color);
        }

        public void ReportErrorWarning(string warningString)
        {
        }

        public void DrawCircle(float radius, ref Matrix transform, ref Color color)
        {
            // The circle is built around the origin, and the transform supplies its placement.
            var center = Vector3.Zero;

            this.renderManager.LineBatch3D.DrawCircle(ref center, radius, ref transform, ref color);
        }
    }
}
