/*
 * Draws a selection frame for a 2D entity: an outline joining four Dot positions, plus an orange
 * point at the entity's own position. Every draw refreshes the outline's end points from the dots,
 * so the outline follows them as they move. The point's size follows the entity's X scale relative
 * to the value captured when dependencies resolved.
 */
using WaveEditor.Core.Helpers;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;

    public class Helper2DDrawable : Drawable2D
    {
        private static int instance = 0;

        [RequiredComponent]
        private Transform2D transform2D;
        /// <summary>
        /// At least four dots are needed. The outline goes 0, 1, 3, 2 and back to 0, so dots 0 and
        /// 3, and dots 1 and 2, must be opposite corners.
        /// </summary>
        private Dot[] dots;
        private Line[] lines = new Line[4];
        private Color lineColor;
        private Camera2D camera2D;

        private Vector3 dot0;
        private Vector3 dot1;
        private Vector3 dot2;
        private Vector3 dot3;

        private float initialZoom;

        public Helper2DDrawable(Dot[] dots)
            : base("Helper2DDrawable" + instance++, DefaultEditorLayers.Helper2D)
        {
            this.dots = dots;

            this.lineColor = Color.WhiteSmoke;
            // Initial end points from the constructor; Draw overwrites all of them before any line
            // is drawn.
            this.lines[0] = new Line(this.dots[0].Position, this.dots[1].Position, this.lineColor);
            this.lines[1] = new Line(this.dots[1].Position, this.dots[3].Position, this.lineColor);
            this.lines[2] = new Line(this.dots[3].Position, this.dots[2].Position, this.lineColor);
            this.lines[3] = new Line(this.dots[2].Position, this.dots[0].Position, this.lineColor);
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            var cameraEntity = this.Owner.Scene.EntityManager.Find("viewportCamera2D");

            if (cameraEntity != null)
            {
                this.camera2D = cameraEntity.FindComponent<Camera2D>();

                // The baseline is the entity's own X scale. It is recorded only when the camera
                // entity exists and stays 0 otherwise.
                this.initialZoom = transform2D.Scale.X;
            }
        }

        public override void Draw(TimeSpan gameTime)
        {
            // Dot positions are 2D and are converted to Vector3 to become line end points.
            this.dot0 = this.dots[0].Position.ToVector3();
            this.dot1 = this.dots[1].Position.ToVector3();
            this.dot2 = this.dots[2].Position.ToVector3();
            this.dot3 = this.dots[3].Position.ToVector3();

            this.lines[0].StartPoint = this.dot0;
            this.lines[0].EndPoint = this.dot1;

            this.lines[1].StartPoint = this.dot1;
            this.lines[1].EndPoint = this.dot3;

            this.lines[2].StartPoint = this.dot3;
            this.lines[2].EndPoint = this.dot2;

            this.lines[3].StartPoint = this.dot2;
            this.lines[3].EndPoint = this.dot0;

            for (int i = 0; i < this.lines.Length; i++)
            {
                this.layer.LineBatch2D.DrawLine(ref this.lines[i]);
            }

            // With a baseline of 1 and a current X scale of 2, the point is 2 * 10 / 1 = 20 units
            // wide.
            float dotSize = transform2D.Scale.X * 10f / this.initialZoom;

            Vector2 position = transform2D.Position;
            Color color = Color.Orange;
            this.layer.LineBatch2D.DrawPoint(ref position, dotSize, ref color, 1f);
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
