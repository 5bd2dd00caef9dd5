/*
 * Draws the world X and Y axes of the 2D viewport as black lines that reach the edges of the
 * visible area. The screen corners are kept in pixels, and the bottom-right corner is updated from
 * the platform's size-changed event. Each draw unprojects both corners through the Camera2D of the
 * entity named viewportCamera2D to find the world extent, then stretches each axis to it.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using WaveEditor.Core.Helpers;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    public class Grid2DDrawable : Drawable2D
    {
        /// <summary>
        /// Half-length of each axis before the first Draw replaces its end points.
        /// </summary>
        private const float LINELENGTH = 1000;

        private Line xAxis;
        private Line yAxis;
        /// <summary>
        /// Screen-space corners of the viewport: the top-left stays at zero, and the bottom-right
        /// tracks the screen size.
        /// </summary>
        private Vector3 viewportLeftUp;
        private Vector3 viewportRightDown;
        private Camera2D camera2D;

        public Grid2DDrawable()
            : base()
        {
            // Only the coordinate that lies along each axis is replaced in Draw, so the LINELENGTH
            // lengths only hold until the first frame.
            this.xAxis = new Line(new Vector2(-LINELENGTH, 0), new Vector2(LINELENGTH, 0), Color.Black, 0f);
            this.yAxis = new Line(new Vector2(0, -LINELENGTH), new Vector2(0, LINELENGTH), Color.Black, 0f);

            var platform = WaveServices.Platform;

            this.viewportLeftUp = Vector3.Zero;
            this.viewportRightDown = new Vector3(platform.ScreenWidth, platform.ScreenHeight, 1f);

            // Keeps the bottom-right corner equal to the new screen size, so the axes still reach
            // the edges after a resize.
            platform.OnScreenSizeChanged += (object s, SizeEventArgs o) =>
            {
                this.viewportRightDown.X = o.Width;
                this.viewportRightDown.Y = o.Height;
            };
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            // Fills the inherited layer field with the editor's GUI3D layer, which Draw uses for
            // LineBatch2D.
            this.layer = this.RenderManager.FindLayer(DefaultEditorLayers.GUI3D);

            var cameraEntity = this.Owner.Scene.EntityManager.Find("viewportCamera2D");
            if (cameraEntity != null)
            {
                // Draw uses camera2D without a check, so the camera entity must exist.
                this.camera2D = cameraEntity.FindComponent<Camera2D>();
            }
        }

        public override void Draw(TimeSpan gameTime)
        {
            var upLeft = this.viewportLeftUp;
            var rightDown = this.viewportRightDown;
            Vector3 worldUpLeft;
            this.camera2D.Unproject(ref upLeft, out worldUpLeft);
            Vector3 worldRightDown;
            this.camera2D.Unproject(ref rightDown, out worldRightDown);

            // Only the coordinate along each axis is changed, so the X axis stays at world y = 0
            // and the Y axis at x = 0. If the screen spans world x from -400 to 400, the X axis
            // runs from (-400, 0) to (400, 0).
            this.xAxis.StartPoint.X = worldUpLeft.X;
            this.xAxis.EndPoint.X = worldRightDown.X;
            this.yAxis.StartPoint.Y = worldUpLeft.Y;
            this.yAxis.EndPoint.Y = worldRightDown.Y;

            layer.LineBatch2D.DrawLine(ref this.xAxis);
            layer.LineBatch2D.DrawLine(ref this.yAxis);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void RefreshBoundingBox()
        {
        }
    }
}
