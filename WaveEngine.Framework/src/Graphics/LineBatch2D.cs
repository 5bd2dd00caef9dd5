using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Batch of 2D lines: the lines queued in a frame are drawn in one line list with the 2D
    /// camera of the frame, or in screen space on a GUI layer. The depth of a 2D line is kept
    /// in the Z of its points.
    /// </summary>
    public sealed class LineBatch2D : IDisposable
    {
        #region Static

        /// <summary>
        /// Number of segments of a circle.
        /// </summary>
        private const int CircleResolution = 25;

        /// <summary>
        /// The unit circle, as pairs of segment points.
        /// </summary>
        private static Vector2[] unitCircle;

        #endregion

        #region Fields

        /// <summary>
        /// The line batch that keeps the lines and their buffers.
        /// </summary>
        private LineBatch3D lineBatch;

        private RenderManager renderManager;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatch2D"/> class.
        /// </summary>
        /// <param name="layer">RenderLayer instance.</param>
        public LineBatch2D(RenderLayer layer)
        {
            this.lineBatch = new LineBatch3D(layer);
            this.renderManager = layer.RenderManager;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of lines queued in the frame.
        /// </summary>
        internal int NumOfLines
        {
            get { return this.lineBatch.NumOfLines; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Drops the lines queued so far.
        /// </summary>
        public void Flush()
        {
            this.lineBatch.Flush();
        }

        /// <summary>
        /// Queues a line.
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawLine(Vector2 start, Vector2 end, Color color, float depth)
        {
            this.DrawLine(ref start, ref end, ref color, depth);
        }

        /// <summary>
        /// Queues a line.
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawLine(ref Vector2 start, ref Vector2 end, ref Color color, float depth)
        {
            Line lineTMP = new Line(start, end, color, depth);
            this.DrawLine(ref lineTMP);
        }

        /// <summary>
        /// Queues a line.
        /// </summary>
        /// <param name="line">The line.</param>
        public void DrawLine(ref Line line)
        {
            this.lineBatch.DrawLine(ref line);
        }

        /// <summary>
        /// Queues a point, drawn as a cross of two segments of 2 * size.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="size">The half length of the segments.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawPoint(Vector2 position, float size, Color color, float depth)
        {
            this.DrawPoint(ref position, size, ref color, depth);
        }

        /// <summary>
        /// Queues a point, drawn as a cross of two segments of 2 * size.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="size">The half length of the segments.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawPoint(ref Vector2 position, float size, ref Color color, float depth)
        {
            Vector2 p1 = new Vector2(position.X + size, position.Y);
            Vector2 p2 = new Vector2(position.X - size, position.Y);
            this.DrawLine(ref p1, ref p2, ref color, depth);
            p1 = new Vector2(position.X, position.Y + size);
            p2 = new Vector2(position.X, position.Y - size);
            this.DrawLine(ref p1, ref p2, ref color, depth);
        }

        /// <summary>
        /// Queues a circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawCircle(ref Vector2 center, float radius, ref Color color, float depth)
        {
            if (unitCircle == null)
            {
                InitializeCircle();
            }

            Vector2 vertex1;
            Vector2 vertex2;
            for (int i = 1; i < unitCircle.Length; i += 2)
            {
                vertex1 = (unitCircle[i - 1] * radius) + center;
                vertex2 = (unitCircle[i] * radius) + center;
                this.DrawLine(ref vertex1, ref vertex2, ref color, depth);
            }
        }

        /// <summary>
        /// Draws the lines queued in the frame.
        /// </summary>
        public void Render()
        {
            // A GUI layer draws in screen space when there is no 2D camera.
            var camera = this.renderManager.CurrentDrawingCamera2D;
            this.lineBatch.Render(camera != null ? camera.ViewProjection : this.renderManager.ScreenViewProjection);
        }

        /// <summary>
        /// Releases the buffers.
        /// </summary>
        public void Dispose()
        {
            this.lineBatch.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the unit circle, as pairs of segment points.
        /// </summary>
        private static void InitializeCircle()
        {
            var circle = new Vector2[CircleResolution * 2];
            float angleDelta = MathHelper.TwoPi / CircleResolution;
            for (int i = 0; i < CircleResolution; i++)
            {
                float angle = i * angleDelta;
                circle[i * 2] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                circle[(i * 2) + 1] = new Vector2((float)Math.Cos(angle + angleDelta), (float)Math.Sin(angle + angleDelta));
            }

            unitCircle = circle;
        }
        #endregion
    }
}
