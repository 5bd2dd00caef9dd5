using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// Draws the debug view of a 3D simulation.
    /// </summary>
    public interface ISimulationDebugDraw3D
    {
        /// <summary>
        /// Draws a text at a location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="textString">The text.</param>
        void Draw3dText(ref Vector3 location, string textString);

        /// <summary>
        /// Draws a line.
        /// </summary>
        /// <param name="from">The start point.</param>
        /// <param name="to">The end point.</param>
        /// <param name="color">The color.</param>
        void DrawLine(ref Vector3 from, ref Vector3 to, ref Color color);

        /// <summary>
        /// Reports an error or warning of the simulation.
        /// </summary>
        /// <param name="warningString">The message.</param>
        void ReportErrorWarning(string warningString);

        /// <summary>
        /// Draws a circle around the origin of a transform.
        /// </summary>
        /// <param name="radius">The radius.</param>
        /// <param name="transform">The transform.</param>
        /// <param name="color">The color.</param>
        void DrawCircle(float radius, ref Matrix transform, ref Color color);
    }
}
