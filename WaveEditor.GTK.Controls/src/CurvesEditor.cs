/*
 * A GTK widget that draws a grid over the unit square on both axes, surrounded by a fixed pixel
 * margin, and hosts curve series painted on a DrawableObjectManager canvas. Each series gets a
 * CurveSeriesManager. A default red series exists from construction and receives key points
 * whenever no series is given. On every expose the inner area is recomputed from the canvas size,
 * the grid is drawn, and the single shared ReferenceSystem2 is updated. Each manager is then
 * rebuilt and its drawables are pointed at that reference. Because the reference is shared and
 * mutated, the grid must be drawn before the managers rebuild.
 */
using Cairo;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WaveEditor.GTK.Controls.Drawables;
using WaveEditor.GTK.Controls.Extensions;
using WaveEditor.GTK.Controls.Models;
using WaveEditor.GTK.Controls.Models.Curves;
using WaveEngine.Common.Math;

namespace WaveEditor.GTK.Controls
{
    [ToolboxItem(true)]
    public partial class CurvesEditor : Bin
    {
        /// <summary>
        /// Pixels reserved on each side of the canvas; the axis labels are drawn inside this
        /// margin. For example, a 400x300 canvas gets an inner area of 240x140 at (80,80).
        /// </summary>
        private const int Padding = 80;

        /// <summary>
        /// Axis ranges and grid steps are fixed in the constructor to 0..1 and 0.1.
        /// </summary>
        private readonly Range<float> horizontalRange;
        private readonly Range<float> verticalRange;
        private readonly float horizontalRangeStep;
        private readonly float verticalRangeStep;

        private Cairo.Rectangle innerArea;
        private CurveSeriesManager defaultSeriesManager;
        private List<CurveSeriesManager> seriesManagers;
        /// <summary>
        /// One instance shared by every manager and its drawables, so updating its origin and
        /// director vector moves all curves at once.
        /// </summary>
        private ReferenceSystem2 gridReference;

        public CurvesEditor()
        {
            this.Build();

            this.horizontalRange = new Range<float>(0, 1);
            this.verticalRange = new Range<float>(0, 1);

            this.horizontalRangeStep = this.verticalRangeStep = 0.1f;
            this.gridReference = new ReferenceSystem2();

            this.drawingCanvas.ExposeEvent += this.OnDrawingCanvasExposeEvent;

            // The default manager always exists; key point calls with a null series resolve to it.
            this.defaultSeriesManager = new CurveSeriesManager(
                    new Series()
                    {
                        Color = Colors.Red,
                    },
                    this.drawingCanvas,
                    this.gridReference);
            this.seriesManagers = new List<CurveSeriesManager>();

            this.seriesManagers.Add(this.defaultSeriesManager);
        }

        #region public methods

        /// <summary>
        /// Duplicates are detected by reference identity. A null series also throws, because null
        /// resolves to the default manager and so counts as already present.
        /// </summary>
        public void AddSeries(Series series)
        {
            CurveSeriesManager manager;
            if (this.TryGetCurveSeriesManager(series, out manager))
            {
                throw new InvalidOperationException("Can't add same series twice");
            }

            manager = new CurveSeriesManager(series, this.drawingCanvas, this.gridReference);

            this.seriesManagers.Add(manager);
        }

        public void AddKeyPoint(KeyPoint newPoint)
        {
            this.AddKeyPoint(newPoint, null);
        }

        /// <summary>
        /// A null series targets the default manager; a series never added throws
        /// InvalidOperationException.
        /// </summary>
        public void AddKeyPoint(KeyPoint newPoint, Series series)
        {
            this.GetCurveSeriesManager(series).AddKeyPoint(newPoint);
        }

        public void RemoveKeyPoint(KeyPoint point)
        {
            this.RemoveKeyPoint(point, null);
        }

        public void RemoveKeyPoint(KeyPoint point, Series series)
        {
            this.GetCurveSeriesManager(series).RemoveKeyPoint(point);
        }
        #endregion

        #region private callbacks
        /// <summary>
        /// ConnectBefore makes this handler run before the canvas's own expose handlers.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnDrawingCanvasExposeEvent(object o, ExposeEventArgs args)
        {
            using (Context context = CairoHelper.Create(this.drawingCanvas.GdkWindow))
            {
                // Recomputed on each expose, so resizing the canvas changes both the grid and the
                // coordinate mapping.
                this.innerArea = GetInnerPaintArea(new Gdk.Rectangle(0, 0, this.drawingCanvas.Allocation.Width, this.drawingCanvas.Allocation.Height));
                // DrawGridLines sets the grid reference, so it must run before the managers
                // rebuild and receive that reference.
                DrawGridLines(context);
                this.UpdateManagerReferences(context);
            }
        }

        private void UpdateManagerReferences(Context context)
        {
            foreach (var seriesManager in this.seriesManagers)
            {
                // Rebuilding first ensures the drawables that receive the reference below are the
                // current ones.
                seriesManager.Build();
                this.UpdateManagerReferences(seriesManager, context);
            }
        }

        private void UpdateManagerReferences(CurveSeriesManager manager, Context context)
        {
            if (manager.SingleKeyFrameLineDrawable != null)
            {
                // The single-key-frame line spans the inner area's width and is 4 pixels high.
                manager.SingleKeyFrameLineDrawable.Size = new Size((int)this.innerArea.Width, 4);
                manager.SingleKeyFrameLineDrawable.ReferenceSystem = this.gridReference;
            }
            foreach (var keyFrame in manager.KeyFrameDrawables)
            {
                keyFrame.Value.ReferenceSystem = this.gridReference;
            }
            foreach (var controlPoints in manager.ControlPointDrawables)
            {
                // Either control point of a pair may be null, so each is checked separately.
                if (controlPoints.Value.Item1 != null)
                {
                    controlPoints.Value.Item1.ReferenceSystem = this.gridReference;
                }
                if (controlPoints.Value.Item2 != null)
                {
                    controlPoints.Value.Item2.ReferenceSystem = this.gridReference;
                }
            }
            foreach (var curve in manager.CurveDrawables)
            {
                curve.Value.ReferenceSystem = this.gridReference;
            }
        }

        private void DrawGridLines(Context context)
        {
            context.SetSourceColor(Colors.BasicColor.ToCairoColor().WithAlpha(0.3));

            // Floor discards a partial cell; the area is then split evenly by the count, so every
            // cell has the same width.
            var horizontalGridCellCount = (int)Math.Floor(this.horizontalRange.Length() / this.horizontalRangeStep);
            var horizontalGridCellSize = (float)this.innerArea.Width / horizontalGridCellCount;

            var verticalGridCellCount = (int)Math.Floor(this.verticalRange.Length() / this.verticalRangeStep);
            var verticalGridCellSize = (float)this.innerArea.Height / verticalGridCellCount;

            // Pixels per unit on each axis; y is negated because screen y grows downward. A
            // 240x140 inner area gives (240, -140).
            this.gridReference.DirectorVector = 
                new Vector2((float)(this.innerArea.Width / this.horizontalRange.Length()), (float)(-this.innerArea.Height / this.verticalRange.Length()));

            // Chosen so that the value (Start, End), i.e. left and top, maps to the inner
            // top-left. Example: director (240, -140) gives offset (0, 140), so the origin is (80,
            // 220), the inner bottom-left, where the value (0,0) lands.
            var offset = Vector2.Negate(
                Vector2.Multiply(
                    new Vector2(this.horizontalRange.Start, this.verticalRange.End),
                    this.gridReference.DirectorVector));
            this.gridReference.CoordinatesOrigin = Vector2.Add(new Vector2((float)this.innerArea.X, (float)this.innerArea.Y), offset);
            
            // Using <= draws count + 1 lines, including both borders.
            for (int i = 0; i <= horizontalGridCellCount; i++)
            {
                var x = (float)this.innerArea.X + (horizontalGridCellSize * i);
                context.MoveTo(x, this.innerArea.Y);
                context.LineTo(x, this.innerArea.Y + this.innerArea.Height);
                context.Stroke();
            }

            for (int i = 0; i <= verticalGridCellCount; i++)
            {
                var y = (float)this.innerArea.Y + (verticalGridCellSize * i);
                context.MoveTo(this.innerArea.X, y);
                context.LineTo(this.innerArea.X + this.innerArea.Width, y);
                context.Stroke();
            }

            // Labels are drawn opaque, unlike the 30% alpha grid.
            context.SetSourceColor(Colors.BasicColor.ToCairoColor());

            // Vertical labels sit 48 pixels left of the inner area, End at the top and Start at
            // the bottom; "N1" gives one decimal in the current culture.
            context.MoveTo(this.innerArea.X - CurvesEditor.Padding / 2d - 8d, this.innerArea.Y);
            context.ShowText(this.verticalRange.End.ToString("N1"));

            context.MoveTo(this.innerArea.X - CurvesEditor.Padding / 2d - 8d, this.innerArea.Y + this.innerArea.Height);
            context.ShowText(this.verticalRange.Start.ToString("N1"));

            // Horizontal labels sit 16 pixels below the inner area and 24 pixels left of their
            // grid line.
            context.MoveTo(this.innerArea.X - CurvesEditor.Padding / 2d + 16d, this.innerArea.Y + this.innerArea.Height + 16d);
            context.ShowText(this.horizontalRange.Start.ToString("N1"));

            context.MoveTo(this.innerArea.X + this.innerArea.Width - CurvesEditor.Padding / 2d + 16d, this.innerArea.Y + this.innerArea.Height + 16d);
            context.ShowText(this.horizontalRange.End.ToString("N1"));
        }

        private CurveSeriesManager GetCurveSeriesManager(Series series)
        {
            CurveSeriesManager manager = null;

            if (series != null)
            {
                // The object casts force reference comparison, bypassing any == overload on
                // Series.
                manager = this.seriesManagers.FirstOrDefault(s => (object)s.Series == (object)series);
                if (manager == null)
                {
                    throw new InvalidOperationException("Given series does not exist");
                }
            }
            else
            {
                manager = this.defaultSeriesManager;
            }
            return manager;
        }

        /// <summary>
        /// Turns the lookup's exception into false; a null series always succeeds, via the default
        /// manager.
        /// </summary>
        private bool TryGetCurveSeriesManager(Series series, out CurveSeriesManager manager)
        {
            manager = null;
            try
            {
                manager = this.GetCurveSeriesManager(series);
                return true;
            }
            catch (InvalidOperationException) { }

            return false;
        }

        /// <summary>
        /// Shrinks the area by Padding on each side; a canvas under 160 pixels in a dimension gives
        /// a zero or negative size.
        /// </summary>
        private static Cairo.Rectangle GetInnerPaintArea(Gdk.Rectangle area)
        {
            return new Cairo.Rectangle(
                area.X + CurvesEditor.Padding,
                area.Y + CurvesEditor.Padding,
                area.Width - CurvesEditor.Padding * 2,
                area.Height - CurvesEditor.Padding * 2);
        }
        #endregion
    }
}
