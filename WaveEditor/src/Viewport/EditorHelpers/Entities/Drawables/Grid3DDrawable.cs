/*
 * Builds a fixed ground grid on the XZ plane once, in the constructor, and draws every stored line
 * into the editor's Grid3D layer on each frame. The lines through the origin are black and the
 * rest are dark gray.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using System.Collections.Generic;
    using WaveEditor.Core.Helpers;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework.Graphics;

    public class Grid3DDrawable : Drawable3D
    {
        /// <summary>
        /// Number of cells per side. Each loop adds MAXLINES + 1 = 21 lines, 42 in all, spanning 20
        /// units.
        /// </summary>
        private const int MAXLINES = 20;

        private List<Line> lines;
        private Line line;
        private RenderLayer layer;

        public Grid3DDrawable()
            : base("Grid3DDrawable")
        {
            this.lines = new List<Line>();
            // One scratch line is reused, and every field is overwritten before each Add.
            this.line = new Line();

            // center is 10, so the lines run from -10 to 10 on each axis.
            float center = MAXLINES / 2f;

            for (int i = 0; i <= MAXLINES; i++)
            {
                // The first loop makes lines parallel to Z at x = -10 through 10; the second loop
                // makes lines parallel to X.
                this.line.StartPoint.X = -center + i;
                this.line.StartPoint.Y = 0;
                this.line.StartPoint.Z = -center;
                this.line.EndPoint.X = -center + i;
                this.line.EndPoint.Y = 0;
                this.line.EndPoint.Z = center;
                // i is compared with the float center, so only i = 10 matches, giving the black
                // line at x = 0.
                this.line.Color = (i == center) ? Color.Black : Color.DarkGray;

                this.lines.Add(this.line);
            }

            for (int i = 0; i <= MAXLINES; i++)
            {
                this.line.StartPoint.X = -center;
                this.line.StartPoint.Y = 0;
                this.line.StartPoint.Z = (-center) + i;
                this.line.EndPoint.X = center;
                this.line.EndPoint.Y = 0;
                this.line.EndPoint.Z = (-center) + i;
                this.line.Color = (i == center) ? Color.Black : Color.DarkGray;

                this.lines.Add(this.line);
            }
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            this.layer = this.RenderManager.FindLayer(DefaultEditorLayers.Grid3D);
        }

        public override void Draw(TimeSpan gameTime)
        {
            for (int i = 0; i < this.lines.Count; i++)
            {
                // The item is copied to a local because DrawLine takes it by ref, and a list
                // element cannot be passed that way.
                var line = this.lines[i];
                this.layer.LineBatch3D.DrawLine(ref line);
            }
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
