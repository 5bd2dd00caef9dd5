/*
 * Draws a small orientation gizmo: three 3D lines from the origin along X, Y and Z, each labelled
 * with a letter made of 2D line segments. The constructor fixes every line and glyph offset once.
 * ResolveDependencies caches the active 2D and 3D cameras and the opaque layer, and Draw uses them
 * on each frame. Each frame, a point just past each axis tip is projected to the screen and the
 * glyph offsets are added around it. The result is then scaled from the platform screen size to
 * the 2D camera's render target before drawing.
 */
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    public class AxisDrawable : Drawable3D
    {
        #region Layer

        /// <summary>
        /// Opaque layer looked up in ResolveDependencies; its LineBatch3D and LineBatch2D receive
        /// every line this drawable emits.
        /// </summary>
        private RenderLayer layer;

        #endregion

        #region Constants

        /// <summary>
        /// Length of each world-space axis line, measured from the origin.
        /// </summary>
        private const float DefaultAxisLength = 0.7f;

        /// <summary>
        /// Extra distance past an axis tip where its letter is anchored, so the X label sits at
        /// (0.8, 0, 0).
        /// </summary>
        private const float TextOffset = 0.1f;

        #endregion

        #region Private Fields

        private Line xline;
        private Line yline;
        private Line zline;
        /// <summary>
        /// World-space label anchors, fixed in the constructor at each tip plus TextOffset along
        /// the same axis.
        /// </summary>
        private Vector3 xText3dPoint;
        private Vector3 yText3dPoint;
        private Vector3 zText3dPoint;

        /// <summary>
        /// Screen-space anchors, overwritten in every Draw from the camera projection.
        /// </summary>
        private Vector2 xText2dPoint;
        private Vector2 yText2dPoint;
        private Vector2 zText2dPoint;

        /// <summary>
        /// Segment endpoints of each letter, stored as offsets from its projected anchor before
        /// scaling.
        /// </summary>
        private Vector2 xStartLine1;
        private Vector2 xEndLine1;
        private Vector2 xStartLine2;
        private Vector2 xEndLine2;

        private Vector2 yStartLine1;
        private Vector2 yEndLine1;
        private Vector2 yStartLine2;
        private Vector2 yEndLine2;

        private Vector2 zStartLine1;
        private Vector2 zEndLine1;
        private Vector2 zStartLine2;
        private Vector2 zEndLine2;
        private Vector2 zStartLine3;
        private Vector2 zEndLine3;

        private Color xLineColor;
        private Color yLineColor;
        private Color zLineColor;
        /// <summary>
        /// Both are cached in ResolveDependencies; Draw uses them without checks, so that call must
        /// have run first.
        /// </summary>
        private Camera3D camera3D;
        private Camera2D camera2D;
        /// <summary>
        /// Scratch endpoints reused for every 2D segment and passed by reference to DrawLine.
        /// </summary>
        private Vector2 auxStart;
        private Vector2 auxEnd;
        private Platform platform;
        #endregion

        #region Constructor

        public AxisDrawable()
            : base("AxisDrawable")
        {
            // 3d
            this.xline.StartPoint = Vector3.Zero;
            this.xline.EndPoint = new Vector3(DefaultAxisLength, 0, 0);
            this.xline.Color = Color.Red;

            this.yline.StartPoint = Vector3.Zero;
            this.yline.EndPoint = new Vector3(0, DefaultAxisLength, 0);
            this.yline.Color = Color.Green;

            this.zline.StartPoint = Vector3.Zero;
            this.zline.EndPoint = new Vector3(0, 0, DefaultAxisLength);
            this.zline.Color = Color.Blue;

            // Calculate 3d to 2d
            this.xText3dPoint = this.xline.EndPoint + (Vector3.UnitX * TextOffset);
            this.yText3dPoint = this.yline.EndPoint + (Vector3.UnitY * TextOffset);
            this.zText3dPoint = this.zline.EndPoint + (Vector3.UnitZ * TextOffset);

            // 2d lines
            var lenght = 25;

            // X

            this.xLineColor = Color.Red;
            // Corners of the glyph box around the anchor: with lenght 25 each corner is (±18.75,
            // ±25), so a letter spans 37.5 by 50 units before scaling.
            var up = new Vector2(-0.75f, 1.0f) * lenght;
            var Uright = new Vector2(0.75f, 1.0f) * lenght;
            var Dleft = new Vector2(-0.75f, -1.0f) * lenght;
            var Down = new Vector2(0.75f, -1.0f) * lenght;

            // X is the two diagonals of that box, crossing at the anchor.
            this.xStartLine1 = up;
            this.xEndLine1 = Down;
            this.xStartLine2 = Dleft;
            this.xEndLine2 = Uright;

            // Y
            this.yLineColor = Color.Green;
            // Y reuses X's first diagonal and adds a second stroke from the opposite corner that
            // stops at the anchor.
            this.yStartLine1 = up;
            this.yEndLine1 = Down;
            this.yStartLine2 = Dleft;
            this.yEndLine2 = Vector2.Zero;

            // Z
            this.zLineColor = Color.Blue;
            // Z is that same diagonal joined to the box's two horizontal edges, at y = +25 and y =
            // -25.
            this.zStartLine1 = up;
            this.zEndLine1 = Down;
            this.zStartLine2 = up;
            this.zEndLine2 = Uright;
            this.zStartLine3 = Dleft;
            this.zEndLine3 = Down;

            this.platform = WaveServices.Platform;
        }

        #endregion

        #region Methods
        #region ResolveDependencies

        /// <summary>
        /// The camera and layer references taken here are kept and are not looked up again in Draw.
        /// </summary>
        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.camera2D = this.RenderManager.ActiveCamera2D;
            this.camera3D = this.RenderManager.ActiveCamera3D;

            this.layer = this.RenderManager.FindLayer(DefaultLayers.Opaque);
        }

        #endregion
        #region Draw

        /// <summary>
        /// Each call issues three 3D lines, then seven 2D segments: two for X, two for Y and three
        /// for Z.
        /// </summary>
        public override void Draw(TimeSpan gameTime)
        {
            Vector2 scaleFactor = new Vector2();

            // Ratio of render target size to platform screen size on each axis; an 800-pixel-wide
            // target on a 1600-pixel screen gives X = 0.5.
            scaleFactor.X = (float)this.camera2D.RenderTarget.Width / (float)this.platform.ScreenWidth;
            scaleFactor.Y = (float)this.camera2D.RenderTarget.Height / (float)this.platform.ScreenHeight;

            // 3d
            this.layer.LineBatch3D.DrawLine(ref this.xline);
            this.layer.LineBatch3D.DrawLine(ref this.yline);
            this.layer.LineBatch3D.DrawLine(ref this.zline);

            // 2d
            var temp = camera3D.Project(ref xText3dPoint);
            // Only X and Y of the projection are kept; the letter is drawn flat at that screen
            // point.
            this.xText2dPoint.X = temp.X;
            this.xText2dPoint.Y = temp.Y;
            // The anchor and the offset are scaled together: anchor (400, 300) plus up (-18.75,
            // 25) at factor 0.5 gives (190.625, 162.5).
            this.auxStart = (this.xText2dPoint + this.xStartLine1) * scaleFactor;
            this.auxEnd = (this.xText2dPoint + this.xEndLine1) * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.xLineColor,
                0);
            this.auxStart = (this.xText2dPoint + this.xStartLine2) * scaleFactor;
            this.auxEnd = (this.xText2dPoint + this.xEndLine2) * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.xLineColor,
                0);

            temp = camera3D.Project(ref yText3dPoint);
            this.yText2dPoint.X = temp.X;
            this.yText2dPoint.Y = temp.Y;
            this.auxStart = (this.yText2dPoint + this.yStartLine1) * scaleFactor;
            this.auxEnd = (this.yText2dPoint + this.yEndLine1) * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.yLineColor,
                0);
            this.auxStart = (this.yText2dPoint + this.yStartLine2) * scaleFactor;
            // The second Y stroke ends at the scaled anchor itself, with no offset added.
            this.auxEnd = this.yText2dPoint * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.yLineColor,
                0);

            temp = camera3D.Project(ref zText3dPoint);
            this.zText2dPoint.X = temp.X;
            this.zText2dPoint.Y = temp.Y;
            // The three Z strokes share the anchor projected above: the diagonal first, then the y
            // = +25 edge, then the y = -25 edge.
            this.auxStart = (this.zText2dPoint + this.zStartLine1) * scaleFactor;
            this.auxEnd = (this.zText2dPoint + this.zEndLine1) * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.zLineColor,
                0);
            this.auxStart = (this.zText2dPoint + this.zStartLine2) * scaleFactor;
            this.auxEnd = (this.zText2dPoint + this.zEndLine2) * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.zLineColor,
                0);
            this.auxStart = (this.zText2dPoint + this.zStartLine3) * scaleFactor;
            this.auxEnd = (this.zText2dPoint + this.zEndLine3) * scaleFactor;
            this.layer.LineBatch2D.DrawLine(
                ref this.auxStart,
                ref this.auxEnd,
                ref this.zLineColor,
                0);
        }

        #endregion
        #endregion

        /// <summary>
        /// Nothing is released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
