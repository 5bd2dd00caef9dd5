/*
 * Draws a flat reference grid on the Y=0 plane, built once in the constructor: 21 lines parallel
 * to Z at X = -10..10 and 21 lines parallel to X at Z = -10..10. The two lines through the origin
 * use the darker ColorA and the rest use ColorB. ResolveDependencies fetches the alpha render
 * layer, and Draw submits every stored line to that layer's 3D line batch each frame.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;

namespace WaveAssetViewer.Viewport.Components
{
    public class Grid3DDrawable : Drawable3D
    {
        private static readonly Color ColorA = new Color(0, 0, 0, 64);
        private static readonly Color ColorB = new Color(64, 64, 64, 64);
        /// <summary>
        /// Both loops run from 0 to MAXLINES inclusive, so each direction gets 21 lines spaced one
        /// unit apart.
        /// </summary>
        private const int MAXLINES = 20;
        private List<Line> lines;
        private RenderLayer layer;
        private Line line;

        public Grid3DDrawable()
            : base("Grid3DDrawable")
        {
            this.lines = new List<Line>();
            this.line = new Line();

            float MAX = 10;

            for (int i = 0; i <= MAXLINES; i++)
            {
                this.line.StartPoint.X = -MAX + i;
                this.line.StartPoint.Y = 0;
                this.line.StartPoint.Z = -MAX;

                this.line.EndPoint.X = -MAX + i;
                this.line.EndPoint.Y = 0;
                this.line.EndPoint.Z = MAX;

                // i equals MAX only when i is 10, which is the line X = 0.
                this.line.Color = (i == MAX) ? Grid3DDrawable.ColorA : Grid3DDrawable.ColorB;

                this.lines.Add(this.line);
            }

            for (int i = 0; i <= MAXLINES; i++)
            {
                this.line.StartPoint.X = -MAX;
                this.line.StartPoint.Y = 0;
                this.line.StartPoint.Z = -MAX + i;

                this.line.EndPoint.X = MAX;
                this.line.EndPoint.Y = 0;
                this.line.EndPoint.Z = -MAX + i;

                // Here i = 10 is the line Z = 0.
                this.line.Color = (i == MAX) ? Grid3DDrawable.ColorA : Grid3DDrawable.ColorB;

                this.lines.Add(this.line);
            }
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            // Draw uses this layer, so it has to be resolved before the first Draw.
            this.layer = this.RenderManager.FindLayer(DefaultLayers.Alpha);
        }

        public override void Draw(TimeSpan gameTime)
        {
            for (int l = 0; l < this.lines.Count; l++)
            {
                Line entryLine = this.lines[l];

                this.layer.LineBatch3D.DrawLine(ref entryLine);
            }
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
