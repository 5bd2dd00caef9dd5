/*
 * Hosts a CurvesEditor in a GTK window and drives it the way a user would, by sending pointer
 * events to its drawing canvas. Each test then checks key and handle positions, and curve values
 * computed through the editor's Bezier model. Show adds the keys and draws once before anything is
 * read. Drag sends a press, a move and a release, then draws again. Each curve segment is a cubic
 * Bezier from one key through its out handle and the next key's in handle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Cairo;
using WaveEditor.GTK.Controls;
using WaveEditor.GTK.Controls.Drawables;
using WaveEditor.GTK.Controls.Drawables.Curves;
using WaveEditor.GTK.Controls.Helpers;
using WaveEditor.GTK.Controls.Models;
using WaveEditor.GTK.Controls.Models.Curves;
using Xunit;

namespace WaveEngine.Tests.GtkControls
{
    /// <summary>
    /// The curves editor in a 560x460 window: less its 80 px padding, a 400x300 grid over the
    /// ranges 0..1, so the value (x, y) is drawn at pixel (80 + 400x, 380 - 300y).
    /// </summary>
    [Collection("Gtk")]
    public class CurvesEditorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own window, editor and
        /// canvas, which Dispose destroys.
        /// </summary>
        private readonly Gtk.Window window;
        private readonly CurvesEditor editor;
        private readonly DrawableObjectManager canvas;

        public CurvesEditorTests()
        {
            this.window = new Gtk.Window("curves");
            this.window.SetDefaultSize(560, 460);
            this.editor = new CurvesEditor();
            this.window.Add(this.editor);
            // The canvas is taken as the first child of the editor's child container; the cast
            // fails if that layout differs.
            this.canvas = (DrawableObjectManager)((Gtk.Container)this.editor.Child).Children[0];
        }

        public void Dispose() => this.window.Destroy();

        [Fact]
        public void DraggingAKeyFrameMovesItWithItsHandleAndReshapesTheCurve()
        {
            var start = Key(0, 0, outHandle: new PointD(0.5, 0));
            var end = Key(1, 1, inHandle: new PointD(0.5, 1));
            this.Show(start, end);

            // x(t) = 1.5t - 1.5t^2 + t^3 and y(t) = 3t^2 - 2t^3: t = 0.25 gives (0.296875, 0.15625).
            Assert.Equal(0.15625, this.ValueAt(0.296875), 1e-4);

            // Drags the end key from (1, 1) to (1, 0.5). Its handle moves by the same offset to
            // (0.5, 0.5), and y(t) becomes 1.5t² − t³. At t = 0.25 that is 0.09375 − 0.015625 =
            // 0.078125, while x(t) stays unchanged.
            this.Drag(Pixel(1, 1), Pixel(1, 0.5));

            AssertPoint(1, 0.5, end.Point);
            AssertPoint(0.5, 0.5, end.InControlPoint.Point);
            Assert.Equal(0.078125, this.ValueAt(0.296875), 1e-4);
        }

        [Fact]
        public void AKeyAddedBetweenTwoSplitsTheCurveWithMirroredHandlesAndItsRemovalJoinsIt()
        {
            var first = Key(0, 0);
            var last = Key(1, 1);
            this.Show(first, last);
            var middle = Key(0.5, 0.25);

            // The new key lands between the two existing ones, splitting their single curve into
            // two. Its expected handles sit at +(0.25, 0.375) and −(0.25, 0.375) from the key, the
            // same offset mirrored.
            this.editor.AddKeyPoint(middle);

            Assert.Equal(new[] { first, middle }, this.Curves().Select(c => c.StartPoint).OrderBy(k => k.Point.X));
            Assert.Equal(new[] { middle, last }, this.Curves().Select(c => c.EndPoint).OrderBy(k => k.Point.X));
            AssertPoint(0.75, 0.625, middle.OutControlPoint.Point);
            AssertPoint(0.25, -0.125, middle.InControlPoint.Point);

            this.editor.RemoveKeyPoint(middle);

            var curve = this.Curves().Single();
            Assert.Same(first, curve.StartPoint);
            Assert.Same(last, curve.EndPoint);
            // With the middle key gone, first and last are joined by a curve that gives y = x, so
            // the value at 0.3 is 0.3.
            Assert.Equal(0.3, this.ValueAt(0.3), 1e-4);
        }

        [Theory]
        [InlineData(0.7, 0.5, 0.7, 0.5)]
        [InlineData(0.4, 0.7, 0.5, 0.7236068)]
        public void DraggingAnOutHandleMirrorsTheInHandleAndFoldsABackwardHandleUp(double toX, double toY, double outX, double outY)
        {
            var middle = Key(0.5, 0.5, new PointD(0.4, 0.4), new PointD(0.6, 0.6));
            this.Show(Key(0, 0, outHandle: new PointD(0.2, 0)), middle, Key(1, 1, inHandle: new PointD(0.8, 1)));

            // Drags the middle key's out handle, which starts at (0.6, 0.6).
            this.Drag(Pixel(0.6, 0.6), Pixel(toX, toY));

            // In the second case the handle is dropped at (0.4, 0.7), left of the key. It sits at
            // offset (−0.1, 0.2), a distance of √0.05 ≈ 0.2236, and is expected straight above the
            // key at (0.5, 0.5 + 0.2236).
            AssertPoint(outX, outY, middle.OutControlPoint.Point);
            // The in handle is the out handle reflected through the key at (0.5, 0.5), so each
            // coordinate is 1 minus the other's.
            AssertPoint(1 - outX, 1 - outY, middle.InControlPoint.Point);
        }

        [Fact]
        public void AKeyFrameIsNotDraggedPastTheHandleOfItsNeighbour()
        {
            var last = Key(1, 1, inHandle: new PointD(0.8, 1));
            this.Show(Key(0, 0), Key(0.5, 0.5, new PointD(0.4, 0.4), new PointD(0.6, 0.6)), last);

            this.Drag(Pixel(1, 1), Pixel(0.3, 1));

            // The key is dragged toward x 0.3 but stops at 0.6, the x of the middle key's out
            // handle. Its in handle would follow to 0.8 − 0.4 = 0.4 but is expected at 0.5, the
            // middle key's x.
            AssertPoint(0.6, 1, last.Point);
            AssertPoint(0.5, 1, last.InControlPoint.Point);
        }

        [Theory]
        [InlineData(0.25, 0.5, 0.375)]
        [InlineData(0.125, 0.375, 0.28125)]
        public void ACurveWhoseXHasNoCubicTermIsEvaluated(double outX, double inX, double x)
        {
            // Handles a third of the width apart leave x(t) without its cubic term (0.75t, and
            // 0.375t + 0.375t^2); y(t) = 3t^2 - 2t^3, and x is taken at t = 0.5, where y is 0.5.
            this.Show(Key(0, 0, outHandle: new PointD(outX, 0)), Key(0.75, 1, inHandle: new PointD(inX, 1)));

            // At t = 0.5, x is 0.75 × 0.5 = 0.375 in the first case and 0.1875 + 0.09375 = 0.28125
            // in the second. Both points must resolve to the single y of 0.5.
            Assert.Equal(0.5, this.ValueAt(x), 1e-4);
        }

        [Fact]
        public void ASeriesIsAddedOnceAndKeysGoOnlyToAddedSeries()
        {
            var series = new Series { Label = "x" };
            this.editor.AddSeries(series);

            // Adding the same series twice throws, and so does adding a key to a series the editor
            // was never given.
            Assert.Throws<InvalidOperationException>(() => this.editor.AddSeries(series));
            Assert.Throws<InvalidOperationException>(() => this.editor.AddKeyPoint(Key(0, 0), new Series()));
        }

        /// <summary>
        /// A handle that is not given stays null rather than defaulting to the key's position.
        /// </summary>
        private static KeyPoint Key(double x, double y, PointD? inHandle = null, PointD? outHandle = null) => new KeyPoint
        {
            Point = new PointD(x, y),
            InControlPoint = inHandle.HasValue ? new ControlPoint { Point = inHandle.Value } : null,
            OutControlPoint = outHandle.HasValue ? new ControlPoint { Point = outHandle.Value } : null,
        };

        /// <summary>
        /// Pixel rows grow downward, so y is subtracted from the grid's bottom edge at row 380.
        /// </summary>
        private static PointD Pixel(double x, double y) => new PointD(80 + (400 * x), 380 - (300 * y));

        private static void AssertPoint(double x, double y, PointD actual)
        {
            Assert.Equal(x, actual.X, 1e-5);
            Assert.Equal(y, actual.Y, 1e-5);
        }

        private void Show(params KeyPoint[] keys)
        {
            foreach (var key in keys)
            {
                this.editor.AddKeyPoint(key);
            }

            this.window.ShowAll();
            // Drawing once after ShowAll makes sure the tests inspect and click a canvas that has
            // been laid out and drawn.
            GtkFixture.DrawNow(this.canvas);
        }

        /// <summary>
        /// Yields one curve model per curve drawable on the canvas, in the canvas's order, which is
        /// why callers sort by X before comparing.
        /// </summary>
        private System.Collections.Generic.IEnumerable<CurveModel> Curves() =>
            this.canvas.Objects.OfType<CurveDrawable>().Select(drawable => drawable.Curve);

        /// <summary>
        /// Evaluates the curve segment that spans x through the editor's Bezier model.
        /// </summary>
        private double ValueAt(double x)
        {
            // Single throws when x lies on a key shared by two segments, such as 0.5 with a middle
            // key, so tests evaluate away from shared keys.
            var curve = this.Curves().Single(c => c.StartPoint.Point.X <= x && x <= c.EndPoint.Point.X);

            // Single also requires the Bezier solver to find exactly one point for this x.
            return new BezierCalcs(curve).GetPointsForX(x).Single().Y;
        }

        /// <summary>
        /// Drags with the left button through the canvas's own event handling, as a user does.
        /// </summary>
        private void Drag(PointD from, PointD to)
        {
            // The press and release carry button 1, while the motion event carries 0 in that
            // field. All three events report Button1Mask as held.
            this.Send(Gdk.EventType.ButtonPress, from, 1);
            this.Send(Gdk.EventType.MotionNotify, to, 0);
            this.Send(Gdk.EventType.ButtonRelease, to, 1);
            GtkFixture.DrawNow(this.canvas);
        }

        private void Send(Gdk.EventType type, PointD at, uint button)
        {
            // EventHelper.New supplies a blank event of the given type. StructureToPtr then
            // overwrites only the fields of PointerEvent, without freeing what was there, and the
            // rest of the event keeps what New gave it.
            var evnt = Gdk.EventHelper.New(type);
            Marshal.StructureToPtr(
                new PointerEvent
                {
                    Type = (int)type,
                    Window = this.canvas.GdkWindow.Handle,
                    X = at.X,
                    Y = at.Y,
                    State = (uint)Gdk.ModifierType.Button1Mask,
                    Button = button,
                },
                evnt.Handle,
                false);
            this.canvas.ProcessEvent(evnt);
        }

        /// <summary>
        /// The head of GdkEventButton and GdkEventMotion (in a motion event Button is is_hint).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PointerEvent
        {
            public int Type;
            public IntPtr Window;
            public sbyte SendEvent;
            public uint Time;
            public double X;
            public double Y;
            public IntPtr Axes;
            public uint State;
            public uint Button;
            public IntPtr Device;
            public double XRoot;
            public double YRoot;
        }
    }
}
