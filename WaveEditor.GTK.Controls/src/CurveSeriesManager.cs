/*
 * Keeps one curve series editable on a drawing canvas by mirroring a linked list of key points,
 * ordered by X, with drawables: a keyframe marker per point, a curve segment between each adjacent
 * pair, in/out control-point handles, and a single line while exactly one keyframe exists.
 * Additions and removals go through AddKeyPoint and RemoveKeyPoint, which update the list first
 * and the drawables second. Once Build has run, they also call FixUp to give inner points both
 * handles and strip the outward handle from the end points. Drag handlers turn canvas positions
 * into curve coordinates through the grid reference and clamp them, so handles stay between
 * neighbouring key points and point the allowed way. Right-click menus add keyframes on a curve or
 * on the single line, or edit and delete a keyframe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaveEditor.GTK.Controls.Extensions;
using WaveEditor.GTK.Controls.Models;
using WaveEditor.GTK.Controls.Models.Curves;
using Vector2 = WaveEngine.Common.Math.Vector2;
using WaveEditor.GTK.Controls.Drawables;
using WaveEditor.GTK.Controls.Drawables.Curves;
using Color = Cairo.Color;
using Gdk;
using Gtk;
using WaveEditor.GTK.Controls.Helpers;
using System.Globalization;

namespace WaveEditor.GTK.Controls
{
    /// <summary>
    /// The key point list and the four drawable collections must change together; the Add* and
    /// Remove* helpers below each update one collection and are called in a fixed order by the
    /// public methods.
    /// </summary>
    internal class CurveSeriesManager
    {
        #region Fields
        /// <summary>
        /// Supplies the colours for curves, active handles and the single line, and is exposed
        /// unchanged through the Series property.
        /// </summary>
        private readonly Series series;

        /// <summary>
        /// Every drawable created here is added to this canvas and removed from it again on
        /// deletion; its Toplevel is also used as the parent window of the edit dialog.
        /// </summary>
        private readonly DrawableObjectManager drawingCanvas;
        /// <summary>
        /// Converts drawable positions to curve coordinates as (position - CoordinatesOrigin) /
        /// DirectorVector; e.g. position (110, 50), origin (10, 250) and director (100, -100) give
        /// raw (100, -200) and curve point (1, 2).
        /// </summary>
        private readonly ReferenceSystem2 gridReference;

        /// <summary>
        /// Kept sorted by X ascending by AddKeyPointNode, so a node's Previous and Next are its
        /// horizontal neighbours, which the curve and constraint code relies on.
        /// </summary>
        private LinkedList<KeyPoint> keyPoints;

        private SingleKeyFrameLineDrawable singleKeyFrameLineDrawable;
        /// <summary>
        /// Keyed by KeyPoint.Identifier.
        /// </summary>
        private Dictionary<Guid, KeyFrameDrawable> keyFrameDrawables;
        /// <summary>
        /// Keyed by the CurveModel's own Identifier, not by a key point, so segments are found by
        /// scanning their start and end points.
        /// </summary>
        private Dictionary<Guid, CurveDrawable> curveDrawables;
        /// <summary>
        /// Keyed by KeyPoint.Identifier; Item1 is the In handle and Item2 the Out handle, and
        /// either may be null.
        /// </summary>
        private Dictionary<Guid, Tuple<ControlPointDrawable, ControlPointDrawable>> controlPointDrawables;

        // Indicates if it's configured to modify the series or not
        private bool built = false;

        private static Dictionary<Type, int> DrawablePriorities = new Dictionary<Type, int>
        {
            { typeof(KeyFrameDrawable), 100 }, 
            { typeof(ControlPointDrawable), 50 }, 
            { typeof(CurveDrawable), 20 },
            { typeof(SingleKeyFrameLineDrawable), 20 },
        };

        #endregion

        #region ctor

        /// <summary>
        /// Only creates empty collections; no drawable exists until points are added, and FixUp and
        /// the constraint checks stay off until Build is called.
        /// </summary>
        public CurveSeriesManager(Series series, DrawableObjectManager drawingCanvas, ReferenceSystem2 gridReference)

        {
            this.series = series;

            this.drawingCanvas = drawingCanvas;
            this.gridReference = gridReference;

            this.keyPoints = new LinkedList<KeyPoint>();

            this.keyFrameDrawables = new Dictionary<Guid, KeyFrameDrawable>();
            this.curveDrawables = new Dictionary<Guid, CurveDrawable>();
            this.controlPointDrawables = new Dictionary<Guid, Tuple<ControlPointDrawable, ControlPointDrawable>>();
        }

        #endregion

        #region Properties

        public SingleKeyFrameLineDrawable SingleKeyFrameLineDrawable => this.singleKeyFrameLineDrawable;
        public LinkedList<KeyPoint> KeyPoints => this.keyPoints;

        public Dictionary<Guid, KeyFrameDrawable> KeyFrameDrawables => this.keyFrameDrawables;

        public Dictionary<Guid, CurveDrawable> CurveDrawables => this.curveDrawables;

        public Dictionary<Guid, Tuple<ControlPointDrawable, ControlPointDrawable>> ControlPointDrawables => this.controlPointDrawables;
        public Series Series => this.series;

        #endregion

        #region Public methods

        /// <summary>
        /// Runs once: it fills in or strips handles for all points added so far and clamps them.
        /// From then on every add and remove also runs FixUp, so points added before Build are
        /// fixed up together here rather than one at a time.
        /// </summary>
        public void Build()
        {
            if (!this.built)
            {
                this.FixUp();

                this.CheckAllKeyPointConstraints();

                this.built = true;
            }
        }

        /// <summary>
        /// The duplicate check matters because the later dictionary Add calls throw on an
        /// identifier that is already present.
        /// </summary>
        public void AddKeyPoint(KeyPoint newPoint)
        {
            if (this.keyPoints.Contains(newPoint)) return;

            // The node has to be inserted first, because AddControlPoints and AddCurve read its
            // Previous and Next neighbours and AddCurve checks the list count.
            var newKeyPointNode = this.AddKeyPointNode(newPoint);

            this.AddKeyFrame(newPoint);

            this.AddControlPoints(newPoint, newKeyPointNode);

            this.AddCurve(newPoint, newKeyPointNode);

            if (this.built)
            {
                // FixUp can create the missing Out handle of the previous point and the missing In
                // handle of the next one, now that they have a new neighbour.
                this.FixUp();

                LinkedListNode<KeyPoint> node = this.keyPoints.Find(newPoint);

                // Only the new point and its direct neighbours are re-clamped, since their allowed
                // X ranges are the only ones that changed when the new point was inserted between
                // them.
                new LinkedListNode<KeyPoint>[] { node.Previous, node, node.Next }.ToList().ForEach(ptc =>
                {
                    if (ptc != null)
                    {
                        this.CheckKeyPointConstraints(ptc.Value);
                    }
                });
            }

            this.drawingCanvas.QueueDraw();
        }

        /// <summary>
        /// When the point is not in the list, nothing is removed, but the single line is still
        /// reconciled and a redraw is still queued.
        /// </summary>
        public void RemoveKeyPoint(KeyPoint point)
        {
            if (this.keyPoints.Contains(point))
            { 
                // Removing the node first means the FixUp below already sees the new first or last
                // point and can strip the handle that now points outward.
                this.keyPoints.Remove(point);

                // Remove KeyFrame
                this.RemoveKeyFrame(point);

                // Remove Curve
                this.RemoveCurves(point);

                // Remove control point
                this.RemoveControlPoints(point);

                // FixUp leaves a sole remaining point with no handles and gives the new end points
                // only their inward handle.
                if (this.built)
                    this.FixUp();
            }

            // In case of having the secondary line
            this.AddOrDeleteSingleKeyFrameLineDrawable();

            this.drawingCanvas.QueueDraw();
        }

        /// <summary>
        /// Counts the non-null handles across all entries; e.g. the pairs (in, out) and (null, out)
        /// give 3.
        /// </summary>
        internal int GetNumberOfControlPointDrawablesCount()
        {
            return this.controlPointDrawables.Sum(x =>
            {
                int r = 0;
                if (x.Value.Item1 != null)
                    r++;
                if (x.Value.Item2 != null)
                    r++;
                return r;
            });
        }

        #endregion

        #region Adding elements

        /// <summary>
        /// Expects the new node to be in the list already. With fewer than two points there is no
        /// segment. A new first point gets a segment to the old first, and a new last point one
        /// from the old last. A point inserted in the middle splits the existing segment: with
        /// points at X 0 and 10 and a new one at 5, segment 0→10 becomes 0→5 and a new segment 5→10
        /// is created.
        /// </summary>
        private void AddCurve(KeyPoint newPoint, LinkedListNode<KeyPoint> newNode)
        {
            if (this.keyPoints.Count < 2)
                return;

            if (newNode.Previous == null && newNode.Next != null)
            {
                this.AddCurveDrawable(newPoint, newNode.Next.Value);
            }
            else if (newNode.Previous != null && newNode.Next == null)
            {
                this.AddCurveDrawable(newNode.Previous.Value, newPoint);
            }
            else
            {
                // The segment to split is the one whose start and end identifiers match the new
                // node's neighbours.
                var splittedCurve = this.curveDrawables.Values
                    .Where(drawable => drawable.Curve.StartPoint.Identifier == newNode.Previous.Value.Identifier && drawable.Curve.EndPoint.Identifier == newNode.Next.Value.Identifier)
                    .Select(drawable => drawable.Curve).FirstOrDefault();
                var finalPoint = splittedCurve.EndPoint;
                // The existing segment is shortened in place, so its drawable and dictionary key
                // stay the same, and only the second half gets a new drawable.
                splittedCurve.EndPoint = newPoint;
                this.AddCurveDrawable(newPoint, finalPoint);
            }
        }

        /// <summary>
        /// An entry is stored even when both handles are null, so every key point has an entry once
        /// it has been added.
        /// </summary>
        private void AddControlPoints(KeyPoint newPoint, LinkedListNode<KeyPoint> newNode)
        {
            ControlPointDrawable inControlPointDrawable = null;
            ControlPointDrawable outControlPointDrawable = null;

            if (newPoint.InControlPoint != null)
            {
                inControlPointDrawable = CreateAndAddControlPointDrawable(newPoint, ControlPointType.In);
            }

            if (newPoint.OutControlPoint != null)
            {
                outControlPointDrawable = CreateAndAddControlPointDrawable(newPoint, ControlPointType.Out);
            }

            
            // Dictionary.Add throws if the identifier already has an entry.
            this.controlPointDrawables.Add(newPoint.Identifier, new Tuple<ControlPointDrawable, ControlPointDrawable>(inControlPointDrawable, outControlPointDrawable));
        }

        /// <summary>
        /// Builds a handle drawable that is black at 40% alpha when idle and the series colour at
        /// 80% when active. It wires up the drag handler and puts the drawable on the canvas; the
        /// caller is responsible for storing it in controlPointDrawables.
        /// </summary>
        private ControlPointDrawable CreateAndAddControlPointDrawable(KeyPoint keyPoint, ControlPointType type)
        {
            var controlPointDrawable = new ControlPointDrawable(keyPoint, type)
            {
                Color = Colors.Black.ToCairoColor().WithAlpha(0.4),
                ActiveColor = this.series.Color.ToCairoColor().WithAlpha(0.8)
            };
            controlPointDrawable.Priority = DrawablePriorities[typeof(ControlPointDrawable)];
            controlPointDrawable.OnDragging += OnControlPointDragging;
            this.drawingCanvas.AddObject(controlPointDrawable);

            return controlPointDrawable;
        }

        /// <summary>
        /// The index is the number of points with a strictly smaller X, so the new point goes after
        /// all of them and before the first point with an equal or greater X; e.g. with Xs 0, 5, 10
        /// a new X of 5 gives index 1 and lands before the existing 5.
        /// </summary>
        private LinkedListNode<KeyPoint> AddKeyPointNode(KeyPoint newPoint)
        {
            var index = this.keyPoints.Count(p => p.Point.X < newPoint.Point.X);
            var newKeyPointNode = (LinkedListNode<KeyPoint>)null;
            if (index == 0)
            {
                newKeyPointNode = this.keyPoints.AddFirst(newPoint);
            }
            else if (index == this.keyPoints.Count)
            {
                newKeyPointNode = this.keyPoints.AddLast(newPoint);
            }
            else
            {
                var nextKeyPoint = this.keyPoints.ElementAt(index);
                // ElementAt picks the point at that index, and Find turns it back into its node so
                // that AddBefore can be used.
                var nextKeyPointNode = this.keyPoints.Find(nextKeyPoint);
                newKeyPointNode = this.keyPoints.AddBefore(nextKeyPointNode, newPoint);
            }

            return newKeyPointNode;
        }

        /// <summary>
        /// Registers the marker under the key point identifier with its drag and right-click
        /// handlers, then reconciles the single line, because the keyframe count has just changed.
        /// </summary>
        private void AddKeyFrame(KeyPoint newPoint)
        {
            var keyFrameDrawable = new KeyFrameDrawable(newPoint)
            {
                Color = Colors.Black.ToCairoColor().WithAlpha(0.4),
                ActiveColor = Colors.Black.ToCairoColor().WithAlpha(0.8),
            };
            keyFrameDrawable.Priority = DrawablePriorities[typeof(KeyFrameDrawable)];
            keyFrameDrawable.OnDragging += OnKeyFrameDragging;
            keyFrameDrawable.OnButtonPress += OnKeyFramePressed;
            this.keyFrameDrawables.Add(newPoint.Identifier, keyFrameDrawable);
            this.drawingCanvas.AddObject(keyFrameDrawable);

            // Compare the last count to delete the secondary line
            this.AddOrDeleteSingleKeyFrameLineDrawable();
        }

        /// <summary>
        /// The single line exists exactly while one keyframe drawable exists. It is created from
        /// the only keyframe's KeyPoint when the count reaches 1 and removed, with its handler
        /// detached, when the count becomes 0 or 2 or more.
        /// </summary>
        private void AddOrDeleteSingleKeyFrameLineDrawable()
        {
            // If there is one KeyFrameDrawable there should be a new line for that one.
            if (this.singleKeyFrameLineDrawable == null && this.keyFrameDrawables.Count == 1)
            {
                this.singleKeyFrameLineDrawable = new SingleKeyFrameLineDrawable(this.keyFrameDrawables.First().Value.KeyPoint)
                {
                    Color = this.series.Color.ToCairoColor(),
                };

                this.singleKeyFrameLineDrawable.Priority = DrawablePriorities[typeof(SingleKeyFrameLineDrawable)];
                this.drawingCanvas.AddObject(this.singleKeyFrameLineDrawable);
                this.singleKeyFrameLineDrawable.OnButtonPress += OnSingleKeyFrameLineButtonPressed;
            }
            else if (this.singleKeyFrameLineDrawable != null && this.keyFrameDrawables.Count != 1)
            {
                this.singleKeyFrameLineDrawable.OnButtonPress -= OnSingleKeyFrameLineButtonPressed;
                this.drawingCanvas.RemoveObject(this.singleKeyFrameLineDrawable);
                this.singleKeyFrameLineDrawable = null;
            }
        }

        /// <summary>
        /// Every segment gets a fresh CurveModel whose Identifier becomes its dictionary key, drawn
        /// in the series colour and made to react to right-clicks.
        /// </summary>
        private void AddCurveDrawable(KeyPoint startPoint, KeyPoint endPoint)
        {
            var newCurve = new CurveModel { StartPoint = startPoint, EndPoint = endPoint };
            var curveDrawable = new CurveDrawable(newCurve)
            {
                Color = this.series.Color
            };
            curveDrawable.Priority = DrawablePriorities[typeof(CurveDrawable)];
            this.curveDrawables.Add(newCurve.Identifier, curveDrawable);
            this.drawingCanvas.AddObject(curveDrawable);
            curveDrawable.OnButtonPress += OnCurveButtonPressed;
        }

        #endregion

        #region Removing elements

        /// <summary>
        /// The entry is removed even when it was missing; Dictionary.Remove on an absent key has no
        /// effect.
        /// </summary>
        private void RemoveControlPoints(KeyPoint point)
        {
            // Remove the two drawables, this method take care
            // if one of them is null
            if (this.controlPointDrawables.TryGetValue(point.Identifier, out var controlPointDrawablePair))
            {
                if (controlPointDrawablePair.Item1 != null)
                    this.RemoveControlPointDrawable(controlPointDrawablePair.Item1);

                if (controlPointDrawablePair.Item2 != null)
                    this.RemoveControlPointDrawable(controlPointDrawablePair.Item2);
            }

            this.controlPointDrawables.Remove(point.Identifier);
        }

        /// <summary>
        /// Detaches the drag handler before taking the handle off the canvas, so the drawable no
        /// longer calls back into this manager.
        /// </summary>
        private void RemoveControlPointDrawable(ControlPointDrawable drawable)
        {
            drawable.OnDragging -= OnControlPointDragging;
            this.drawingCanvas.RemoveObject(drawable);
        }

        /// <summary>
        /// Remove the curves associated to the removed keypoint
        /// </summary>
        /// <param name="point"></param>
        private void RemoveCurves(KeyPoint point)
        {
            // This query is lazy and runs again on each Count, First and Last below; all of those
            // reads happen before any segment is changed.
            var curvesToCheck = this.curveDrawables.Where(pair => 
                (pair.Value.Curve.StartPoint != null && pair.Value.Curve.StartPoint.Identifier == point.Identifier) || 
                (pair.Value.Curve.EndPoint != null && pair.Value.Curve.EndPoint.Identifier == point.Identifier));

            // The point was in the middle of two curves. Join the curve
            if (curvesToCheck.Count() == 2)
            {
                var firstCurve = curvesToCheck.First();
                var secondCurve = curvesToCheck.Last();

                // The segment that ends at the removed point is kept and stretched to the other
                // segment's end, and the one that starts there is dropped; e.g. 0→5 and 5→10 with
                // 5 removed become a single 0→10.
                var finalCurveDrawable = firstCurve.Value.Curve.EndPoint.Equals(point) ? firstCurve.Value : secondCurve.Value;
                var curveToRemove = finalCurveDrawable == secondCurve.Value ? firstCurve.Value : secondCurve.Value;

                // Update the end KeyPoint of the final Curve
                finalCurveDrawable.Curve.EndPoint = curveToRemove.Curve.EndPoint;

                // Remove the second curve
                this.RemoveCurveDrawable(curveToRemove);
            }
            // Remove the curve if is the last or first curve drawable
            else if (curvesToCheck.Count() == 1)
            {
                // A single match means an end point was removed, so its only segment goes. No
                // match means there were fewer than two points, and nothing is done.
                var curveToRemove = curvesToCheck.First();
                this.RemoveCurveDrawable(curveToRemove.Value);
            }
        }


        /// <summary>
        /// Detaches both handlers before taking the marker off the canvas; the dictionary entry is
        /// dropped whether or not it was found.
        /// </summary>
        private void RemoveKeyFrame(KeyPoint point)
        {
            if (this.keyFrameDrawables.TryGetValue(point.Identifier, out var keyframeDrawable))
            {
                keyframeDrawable.OnDragging -= OnKeyFrameDragging;
                keyframeDrawable.OnButtonPress -= OnKeyFramePressed;
                this.drawingCanvas.RemoveObject(keyframeDrawable);
            }

            this.keyFrameDrawables.Remove(point.Identifier);
        }

        /// <summary>
        /// The dictionary key is the curve's identifier, which is why it is read from the
        /// drawable's Curve.
        /// </summary>
        private void RemoveCurveDrawable(CurveDrawable drawable)
        {
            drawable.OnButtonPress -= OnCurveButtonPressed;
            this.drawingCanvas.RemoveObject(drawable);
            this.curveDrawables.Remove(drawable.Curve.Identifier);
        }

        #endregion

        #region Auxiliary methods

        private Tuple<CurveModel, ControlPointType> GetCurveModelWithStartOrEndPoint(KeyPoint keyPoint)
        {
            return this.curveDrawables.Values.Select(curveDrawable => curveDrawable.Curve)
                .Select(curve =>
                {
                    if (keyPoint.Point.Equals(curve.StartControlPoint.Point))
                    {
                        return Tuple.Create(curve, ControlPointType.Out);
                    }
                    else if (keyPoint.Point.Equals(curve.StartControlPoint.Point))
                    {
                        return Tuple.Create(curve, ControlPointType.In);
                    }

                    return null;
                })
                .Where(c => c != null).FirstOrDefault();
        }

        #endregion

        #region Fix up methods

        /// <summary>
        /// Enforces the handle layout. A sole point has no handles. With two or more points, the
        /// first has no In, the last has no Out, and every other missing handle is created halfway
        /// toward its neighbour. Handles that already exist are never moved here, and an empty list
        /// is left untouched.
        /// </summary>
        private void FixUp()
        {
            if (this.keyPoints.Count == 1)
            {
                // Remove in/out CPs
                var target = this.keyPoints.First.Value;
                // Both handles are cleared on the model before their drawables are removed, so
                // neither side is left drawn without a model.
                target.InControlPoint = target.OutControlPoint = null;

                FixUpControlPointDrawable(target, ControlPointType.In, true);
                FixUpControlPointDrawable(target, ControlPointType.Out, true);

                // Remove the CP drawables
                if (this.controlPointDrawables.ContainsKey(target.Identifier))
                {
                    // FixUpControlPointDrawable always writes back a pair, here (null, null), so
                    // the entry is dropped afterwards to leave the sole point without one.
                    this.controlPointDrawables.Remove(target.Identifier);
                }
            }
            else if (this.keyPoints.Count > 1)
            {
                for (int i = 0; i < this.keyPoints.Count; i++)
                {
                    var target = this.keyPoints.ElementAt(i);

                    if (i == 0)
                    {
                        // The first point musn't have In CP
                        target.InControlPoint = null;

                        // Remove the element
                        FixUpControlPointDrawable(target, ControlPointType.In, true);
                    }
                    else
                    {
                        // Fix In CP
                        if (target.InControlPoint == null)
                        {
                            // Only a missing handle is created; an existing In handle keeps the
                            // position the user gave it.
                            FixUpControlPoint(target, i, ControlPointType.In);

                            // Add the drawable
                            FixUpControlPointDrawable(target, ControlPointType.In, false);
                        }
                    }

                    if (i == this.keyPoints.Count - 1)
                    {
                        // The last point mustn't have Out CP
                        target.OutControlPoint = null;

                        // Remove the element
                        FixUpControlPointDrawable(target, ControlPointType.Out, true);
                    }
                    else
                    {
                        // Fix Out CP
                        if (target.OutControlPoint == null)
                        {
                            // Fix an arbitrary position
                            FixUpControlPoint(target, i, ControlPointType.Out);

                            // Add the drawable
                            FixUpControlPointDrawable(target, ControlPointType.Out, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the new handle at the midpoint between the point and its neighbour on that side.
        /// E.g. a point at (10, 4) with the previous point at (0, 0) gets In (5, 2); with the next
        /// point at (20, 8) it gets Out (15, 6). If there is no neighbour on that side, the point
        /// is left unchanged.
        /// </summary>
        private void FixUpControlPoint(KeyPoint point, int pointIndex, ControlPointType controlPointType)
        {
            var controlPoint = new ControlPoint();
            var isInControlPoint = controlPointType == ControlPointType.In;

            var neighbourIndex = isInControlPoint ? pointIndex - 1 : pointIndex + 1;
            if (neighbourIndex < 0 || neighbourIndex > this.keyPoints.Count - 1) return;

            var pointNeighbor = this.keyPoints.ElementAt(neighbourIndex);

            // Calculate the X position
            var x = isInControlPoint ? point.Point.X - pointNeighbor.Point.X : pointNeighbor.Point.X - point.Point.X;

            // Calculate the Y position
            var y = isInControlPoint ? point.Point.Y - pointNeighbor.Point.Y : pointNeighbor.Point.Y - point.Point.Y;

            // Calculate the CP vector point attending if it's an In or Out control point
            controlPoint.Point = isInControlPoint ? new Cairo.PointD(pointNeighbor.Point.X + x / 2, pointNeighbor.Point.Y + y / 2) : new Cairo.PointD(point.Point.X + x / 2, point.Point.Y + y / 2);

            // Update the new value
            if (isInControlPoint)
            {
                point.InControlPoint = controlPoint;
            }
            else
            {
                point.OutControlPoint = controlPoint;
            }
        }

        /// <summary>
        /// Reads the current pair, or (null, null) when there is none. It removes or creates only
        /// the requested side and writes a new pair back, so an entry exists afterwards even when
        /// nothing was changed.
        /// </summary>
        private void FixUpControlPointDrawable(KeyPoint point, ControlPointType controlPointType, bool remove)
        {
            var controlPointDrawables = this.controlPointDrawables.ContainsKey(point.Identifier) ? this.controlPointDrawables[point.Identifier] : new Tuple<ControlPointDrawable, ControlPointDrawable>(null, null);

            var isIn = controlPointType == ControlPointType.In;
            var drawable = controlPointType == ControlPointType.In ? controlPointDrawables.Item1 : controlPointDrawables.Item2;

            // Remove if it exists
            if (remove && drawable != null)
            {
                this.RemoveControlPointDrawable(drawable);
                drawable = null;
            }
            // Create if it doesn't exists
            else if (!remove && drawable == null)
            {
                drawable = CreateAndAddControlPointDrawable(point, controlPointType);
            }

            // Tuple items cannot be set, so a new pair is built that keeps the other side as it
            // was.
            var newDrawable = isIn ? new Tuple<ControlPointDrawable, ControlPointDrawable>(drawable, controlPointDrawables.Item2) : new Tuple<ControlPointDrawable, ControlPointDrawable>(controlPointDrawables.Item1, drawable);

            // Update the control point
            this.controlPointDrawables[point.Identifier] = newDrawable;
        }

        #endregion

        #region Check Constraints methods

        /// <summary>
        /// Finds the owning key point by matching the handle's coordinates through HasControlPoint,
        /// and ignores the drag when no point matches. It converts the drawable position through
        /// the grid reference and writes it into the In or Out handle according to the drawable's
        /// type, then clamps with applyOpposite set so the other handle follows.
        /// </summary>
        private void OnControlPointDragging(object sender, EventMotion e)
        {
            var drawable = sender as ControlPointDrawable;

            var originalKeyPoint = this.keyPoints.FirstOrDefault(p => p.HasControlPoint(drawable.ControlPoint.Point));

            if (originalKeyPoint == null) return;


            Vector2 rawPoint = drawable.Position.AsVector() - gridReference.CoordinatesOrigin;
            var isOut = drawable.Type == ControlPointType.Out;

            Cairo.PointD curvePoint = (rawPoint / gridReference.DirectorVector).AsPoint();
            (isOut ? originalKeyPoint.OutControlPoint : originalKeyPoint.InControlPoint).Point = curvePoint;

            this.CheckControlPointConstraints(originalKeyPoint, true, drawable.Type);
        }

        /// <summary>
        /// The handle on the requested side must be non-null. For Mirrored points the opposite
        /// handle is set to the reflection of the clamped one through the key point. With
        /// applyOpposite the method recurses once for the other side, clamping it and, for Mirrored
        /// points, reflecting it back, so the two handles end up symmetric.
        /// </summary>
        private void CheckControlPointConstraints(KeyPoint point, bool applyOpposite, ControlPointType controlPointType = ControlPointType.Out)
        {
            var isOut = controlPointType == ControlPointType.Out;
            var changedControlPoint = isOut ? point.OutControlPoint : point.InControlPoint;
            var oppositeControlPoint = isOut ? point.InControlPoint : point.OutControlPoint;

            var changedControlPointConstrained = this.ApplyControlPointConstraints(point, changedControlPoint.Point, isOut);
            changedControlPoint.Point = changedControlPointConstrained;

            if (point.HandleMode == HandleMode.Mirrored && oppositeControlPoint != null)
            {
                // Reflection through the key point; e.g. a key point at (5, 5) and a handle at (7,
                // 6) give offset (-2, -1) and an opposite handle at (3, 4).
                var offset = -new Vector2((float)(changedControlPointConstrained.X - point.Point.X), (float)(changedControlPointConstrained.Y - point.Point.Y));
                oppositeControlPoint.Point = (point.Point.AsVector() + offset).AsPoint();
            }

            if (applyOpposite && oppositeControlPoint != null)
            {
                this.CheckControlPointConstraints(point, false, isOut ? ControlPointType.In : ControlPointType.Out);
            }
        }

        private void CheckAllKeyPointConstraints()
        {
            // ToList takes a snapshot, so the list is not enumerated while the constraint code
            // works on its points.
            this.keyPoints.ToList().ForEach(kp =>
            {
                this.CheckKeyPointConstraints(kp);
            });
        }

        /// <summary>
        /// Clamps whichever handle exists. When both exist it starts from Out and lets the
        /// recursion handle In. A point without handles is left as it is, and null throws.
        /// </summary>
        private void CheckKeyPointConstraints(KeyPoint targetKeyPoint)
        {
            if (targetKeyPoint == null)
                throw new ArgumentNullException(nameof(targetKeyPoint));

            if (targetKeyPoint.InControlPoint != null && targetKeyPoint.OutControlPoint == null)
            {
                this.CheckControlPointConstraints(targetKeyPoint, false, ControlPointType.In);
            }
            else if (targetKeyPoint.OutControlPoint != null && targetKeyPoint.InControlPoint == null)
            {
                this.CheckControlPointConstraints(targetKeyPoint, false, ControlPointType.Out);
            }
            else if (targetKeyPoint.InControlPoint != null && targetKeyPoint.OutControlPoint != null)
            {
                this.CheckControlPointConstraints(targetKeyPoint, true, ControlPointType.Out);
            }
        }

        /// <summary>
        /// Expects the key point to be in the list. It clamps the handle X between the neighbouring
        /// key points, and for a Mirrored inner point also within the smaller neighbour distance,
        /// so the mirrored twin fits too. It then forces the handle direction: Out handles need an
        /// angle to UnitY of at least 0 and In handles of at most 0.
        /// </summary>
        private Cairo.PointD ApplyControlPointConstraints(KeyPoint keyPoint, Cairo.PointD controlPointPoint, bool isOutControlPoint)
        {
            var node = this.keyPoints.Find(keyPoint);

            var lastKeyPoint = node.Previous?.Value;
            var nextKeyPoint = node.Next?.Value;

            // Can't overcome the keyPoints horizontally
            if (lastKeyPoint != null)
            {
                if (controlPointPoint.X < lastKeyPoint.Point.X)
                {
                    controlPointPoint.X = lastKeyPoint.Point.X;
                }
            }

            if (nextKeyPoint != null)
            {
                if (controlPointPoint.X > nextKeyPoint.Point.X)
                {
                    controlPointPoint.X = nextKeyPoint.Point.X;
                }
            }

            // Control point should be balanced horizontally
            if (lastKeyPoint != null && nextKeyPoint != null)
            {
                if (keyPoint.HandleMode == HandleMode.Mirrored)
                {
                    // E.g. previous X 0, point X 4 and next X 10 give min 4, so a handle at X 9 is
                    // pulled back to 8 and its mirror lands at 0, which is still within range.
                    var distanceToLast = Math.Abs(keyPoint.Point.X - lastKeyPoint.Point.X);
                    var distanceToNext = Math.Abs(nextKeyPoint.Point.X - keyPoint.Point.X);
                    var min = Math.Min(distanceToLast, distanceToNext);
                    if (controlPointPoint.X < keyPoint.Point.X - min)
                    {
                        controlPointPoint.X = keyPoint.Point.X - min;
                    }

                    if (controlPointPoint.X > keyPoint.Point.X + min)
                    {
                        controlPointPoint.X = keyPoint.Point.X + min;
                    }
                }
            }

            var handleOffset = new Vector2((float)(controlPointPoint.X - keyPoint.Point.X), (float)(controlPointPoint.Y - keyPoint.Point.Y));
            var signedAngle = Vector2.Angle(Vector2.UnitY, handleOffset);

            var sign = isOutControlPoint ? 1 : -1;
            // The negated comparison also catches a NaN angle. A handle that fails is replaced by
            // a vertical handle of the same length, pointing up or down depending on whether the
            // angle was within a quarter turn on the wrong side.
            if (!(signedAngle * sign >= 0f))
            {
                var direction = isOutControlPoint ? (signedAngle < 0 && signedAngle >= -Math.PI / 4) ? Vector2.UnitY : -Vector2.UnitY : (signedAngle > 0 && signedAngle <= Math.PI / 4) ? Vector2.UnitY : -Vector2.UnitY;
                controlPointPoint = (keyPoint.Point.AsVector() + Vector2.Multiply(direction, handleOffset.Length())).AsPoint();
            }

            return controlPointPoint;
        }

        /// <summary>
        /// Clamps the new X between the previous point's Out handle X and the next point's In
        /// handle X; Y is not limited. E.g. with those handles at X 3 and 12, a requested X of 15
        /// becomes 12. The point and both its handles then move by the same offset, so the handle
        /// shape is kept, and the handles are re-clamped.
        /// </summary>
        private void ChangeKeyPoint(KeyPoint keyPoint, Cairo.PointD newKeyPointPoint)
        {
            var node = this.keyPoints.Find(keyPoint);

            var lastKeyPointOutControlPointPoint = node.Previous?.Value.OutControlPoint?.Point;
            var nextKeyPointInControlPoint = node.Next?.Value.InControlPoint?.Point;

            // Can't overcome the keyPoints horizontally
            if (lastKeyPointOutControlPointPoint.HasValue)
            {
                if (newKeyPointPoint.X < lastKeyPointOutControlPointPoint.Value.X)
                {
                    newKeyPointPoint.X = lastKeyPointOutControlPointPoint.Value.X;
                }
            }

            if (nextKeyPointInControlPoint.HasValue)
            {
                if (newKeyPointPoint.X > nextKeyPointInControlPoint.Value.X)
                {
                    newKeyPointPoint.X = nextKeyPointInControlPoint.Value.X;
                }
            }

            // The offset has to be taken before keyPoint.Point is overwritten, because it is
            // measured from the old position.
            var offset = new Vector2((float)(newKeyPointPoint.X - keyPoint.Point.X), (float)(newKeyPointPoint.Y - keyPoint.Point.Y));

            keyPoint.Point = newKeyPointPoint;

            if (keyPoint.InControlPoint != null)
            {
                keyPoint.InControlPoint.Point = (keyPoint.InControlPoint.Point.AsVector() + offset).AsPoint();
            }

            if (keyPoint.OutControlPoint != null)
            {
                keyPoint.OutControlPoint.Point = (keyPoint.OutControlPoint.Point.AsVector() + offset).AsPoint();
            }

            // Starting from In is enough when both handles exist, since the applyOpposite
            // recursion then clamps Out as well.
            if (keyPoint.InControlPoint != null)
            {
                this.CheckControlPointConstraints(keyPoint, true, ControlPointType.In);
            }
            else if (keyPoint.OutControlPoint != null)
            {
                this.CheckControlPointConstraints(keyPoint, true, ControlPointType.Out);
            }
        }

        /// <summary>
        /// The keyframe drawable carries its KeyPoint, so no coordinate lookup is needed here,
        /// unlike for handles; the position goes through the same grid conversion.
        /// </summary>
        private void OnKeyFrameDragging(object sender, EventMotion e)
        {
            var keyframeDrawable = sender as KeyFrameDrawable;
            Vector2 rawPoint = keyframeDrawable.Position.AsVector() - gridReference.CoordinatesOrigin;

            var originalKeyFrame = keyframeDrawable.KeyPoint;

            Cairo.PointD curvePoint = (rawPoint / gridReference.DirectorVector).AsPoint();

            this.ChangeKeyPoint(originalKeyFrame, curvePoint);
        }

        #region On Button Pressed

        /// <summary>
        /// Only a right-click while a point on the curve is hovered offers the menu, because the
        /// hovered point becomes the new key point's position.
        /// </summary>
        private void OnCurveButtonPressed(object sender, EventButton @event)
        {
            var curveDrawable = sender as CurveDrawable;

            if (@event.IsRightButton() && curveDrawable != null)
            {
                if (curveDrawable.HoveredPoint != null)
                {
                    this.ShowAddKeyframeMenu<CurveDrawable>(curveDrawable, @event, this.CalcNewKeypointForCurve);
                }
            }
        }

        private void OnSingleKeyFrameLineButtonPressed(object sender, EventButton @event)
        {
            var singleKeyFrameDrawable = sender as SingleKeyFrameLineDrawable;

            if (@event.IsRightButton())
            {
                this.ShowAddKeyframeMenu<SingleKeyFrameLineDrawable>(singleKeyFrameDrawable, @event, this.CalcNewKeypointForSingleKeyFrame);
            }
        }

        /// <summary>
        /// Pops up a one-item menu. The drawable and the original event are captured, so the add
        /// action runs with the click that opened the menu, not with the menu item's own event.
        /// </summary>
        private void ShowAddKeyframeMenu<T>(T drawable, EventButton @event, Action<T, EventButton> addAction) where T : DrawableObject
        {
            var menu = new Menu();

            // Add Keyframe
            var addKeyFrameMenuItem = new MenuItem("Add keyframe");

            addKeyFrameMenuItem.ButtonPressEvent += (_, __) =>
            {
                addAction(drawable, @event);
            };
            menu.Add(addKeyFrameMenuItem);

            menu.ShowAll();
            menu.Popup();
        }

        /// <summary>
        /// Puts the new key point at the hovered position and its handles 0.1 along the negated and
        /// the positive tangent; e.g. hovered (2, 3) and tangent (1, 0) give In (1.9, 3) and Out
        /// (2.1, 3). AddKeyPoint then inserts the point in X order and splits the segment it lands
        /// on.
        /// </summary>
        private void CalcNewKeypointForCurve(CurveDrawable curveDrawable, EventButton @event)
        {
            var bezierCalcs = new BezierCalcs(curveDrawable.Curve);
            var tangent = bezierCalcs.GetTangent(curveDrawable.HoveredPoint.Value);
            var inControlPointVector = curveDrawable.HoveredPoint.Value.AsVector() + Vector2.Multiply(Vector2.Negate(tangent), 0.1f);
            var outControlPointVector = curveDrawable.HoveredPoint.Value.AsVector() + Vector2.Multiply(tangent, 0.1f);
            this.AddKeyPoint(new KeyPoint
            {
                Point = curveDrawable.HoveredPoint.Value,
                InControlPoint = new ControlPoint() { Point = inControlPointVector.AsPoint() },
                OutControlPoint = new ControlPoint() { Point = outControlPointVector.AsPoint() },
            });
        }

        /// <summary>
        /// The new point takes the hovered X and the existing point's Y and has no handles; once
        /// Build has run, FixUp adds them. As the second keyframe, it also makes AddKeyFrame remove
        /// the single line.
        /// </summary>
        private void CalcNewKeypointForSingleKeyFrame(SingleKeyFrameLineDrawable drawable, EventButton @event)
        {
            if (drawable.HoveredPoint.HasValue)
            {
                var newPoint = new Cairo.PointD(drawable.HoveredPoint.Value.X, drawable.KeyPoint.Point.Y);

                this.AddKeyPoint(new KeyPoint
                {
                    Point = newPoint,
                });
            }
        }

        /// <summary>
        /// Only a right-click opens the options menu; other buttons do nothing here.
        /// </summary>
        private void OnKeyFramePressed(object sender, EventButton e)
        {
            var keyFrameDrawable = sender as KeyFrameDrawable;

            if (e.IsRightButton())
            {
                if (keyFrameDrawable != null)
                {
                    this.ShowKeyFrameOptionsMenu(keyFrameDrawable.KeyPoint);
                }
            }
        }

        /// <summary>
        /// Edit opens the blocking dialog and then queues a redraw. Delete needs no extra redraw,
        /// because RemoveKeyPoint queues one itself.
        /// </summary>
        private void ShowKeyFrameOptionsMenu(KeyPoint point)
        {
            var menu = new Menu();

            // Edit
            var editKeyFrameMenuItem = new MenuItem("Edit");

            editKeyFrameMenuItem.ButtonPressEvent += (_, __) =>
            {
                this.OpenKeyEditDialog(point);
                this.drawingCanvas.QueueDraw();
            };
            menu.Add(editKeyFrameMenuItem);

            // Separator
            menu.Add(new SeparatorMenuItem());

            // Remove
            var removeKeyFrameMenuItem = new MenuItem("Delete");

            removeKeyFrameMenuItem.ButtonPressEvent += (_, __) =>
            {
                this.RemoveKeyPoint(point);
            };
            menu.Add(removeKeyFrameMenuItem);

            menu.ShowAll();
            menu.Popup();
        }

        /// <summary>
        /// Run blocks until the dialog is closed; the entries are read after that and before
        /// Destroy. The values are shown and parsed in the invariant culture, so a dot is the
        /// decimal separator. The new position goes through ChangeKeyPoint, so a typed X may be
        /// clamped between the neighbouring handles.
        /// </summary>
        private void OpenKeyEditDialog(KeyPoint keyPoint)
        {
            var dialog = new MessageDialog(this.drawingCanvas.Toplevel as Gtk.Window,
                                      DialogFlags.Modal | DialogFlags.DestroyWithParent, 
                                      MessageType.Other,
                                      ButtonsType.Ok,
                                      "Edit point");

            var vbox = dialog.VBox;

            var rowX = new HBox();
            var labelX = new Label("X: ");
            rowX.PackStart(labelX, false, true, 2);
            var entryX = new Entry { Text = keyPoint.Point.X.ToString(CultureInfo.InvariantCulture) };
            rowX.PackStart(entryX, false, true, 2);
            vbox.PackStart(rowX, false, true, 0);

            var rowY = new HBox();
            var labelY = new Label("Y: ");
            rowY.PackStart(labelY, false, true, 2);
            var entryY = new Entry { Text = keyPoint.Point.Y.ToString(CultureInfo.InvariantCulture) };
            rowY.PackStart(entryY, false, true, 2);
            vbox.PackStart(rowY, false, true, 0);

            dialog.ShowAll();
            dialog.Run();

            // Text that does not parse keeps the old coordinate; e.g. "1,5" fails because
            // NumberStyles.Float does not allow group separators, so X stays as it was.
            if (!double.TryParse(entryX.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var x))
            {
                x = keyPoint.Point.X;
            }
            
            if (!double.TryParse(entryY.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                y = keyPoint.Point.Y;
            }

            var newPoint = new Cairo.PointD(x, y);
            this.ChangeKeyPoint(keyPoint, newPoint);
            dialog.Destroy();
        }

        #endregion

        #endregion
    }
}
