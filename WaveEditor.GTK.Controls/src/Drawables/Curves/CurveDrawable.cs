namespace WaveEditor.GTK.Controls.Drawables.Curves
{
    using System;
    using Cairo;
    using Gdk;
    using Models;
    using WaveEditor.GTK.Controls.Extensions;
    using WaveEditor.GTK.Controls.Helpers;
    using WaveEngine.Common.Math;

    /// <summary>
    /// The drawable of a curve.
    /// </summary>
    internal class CurveDrawable : DrawableObject
    {
        /// <summary>
        /// Tolerance on Y, in reference-system units rather than pixels, when matching the pointer
        /// to the curve.
        /// </summary>
        private const double CollissionEpsilon = 0.01;
        /// <summary>
        /// Length of each debug tangent half, in pixels.
        /// </summary>
        private const float TangentLength = 50f;
        private PointD? currentTangentPoint = null;
        private Vector2? currentTangentVector = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveDrawable" /> class.
        /// </summary>
        /// <param name="curve">The curve to draw.</param>
        public CurveDrawable(CurveModel curve)
        {
            this.Curve = curve;
        }

        /// <summary>
        /// Gets the curve drawn.
        /// </summary>
        public CurveModel Curve { get; private set; }

        /// <summary>
        /// Gets or sets the reference system used to draw.
        /// </summary>
        public ReferenceSystem2 ReferenceSystem { get; set; }

        /// <summary>
        /// Gets or sets the default color used to draw.
        /// </summary>
        public Gdk.Color Color { get; set; }

        /// <summary>
        /// Gets the point hovered of the curve.
        /// </summary>
        public Cairo.PointD? HoveredPoint { get; private set; }

        /// <summary>
        /// Draws the drawable.
        /// </summary>
        /// <param name="context">The Cairo context to use to draw.</param>
        public override void Draw(Cairo.Context context)
        {
            if (this.ReferenceSystem == null)
            {
                return;
            }

            // Uses the whole effective area as the coarse hit area; the exact test against the
            // curve happens in IsCollidingWith.
            this.ObjectArea = this.EffectiveArea;

            context.SetSourceColor(this.Color.ToCairoColor());

            var cartesianStartPoint = this.Curve.StartPoint.Point.ProjectAsVector(this.ReferenceSystem);
            var cartesianEndPoint = this.Curve.EndPoint.Point.ProjectAsVector(this.ReferenceSystem);
            var cartesianStartControlPoint = this.Curve.StartControlPoint.Point.ProjectAsVector(this.ReferenceSystem);
            var cartesianEndControlPoint = this.Curve.EndControlPoint.Point.ProjectAsVector(this.ReferenceSystem);

            var lineWidth = context.LineWidth;

            if (this.State != DrawableState.None)
            {
                context.LineWidth = context.LineWidth * 2;
            }

            // Cubic Bezier from start to end, with the two control points as handles, all
            // projected into canvas space first.
            context.MoveTo(cartesianStartPoint.AsPoint());
            context.CurveTo(
                cartesianStartControlPoint.AsPoint(),
                cartesianEndControlPoint.AsPoint(),
                cartesianEndPoint.AsPoint());

            context.Stroke();

            // Restores the width before the debug tangents are drawn, so they always use the
            // normal width.
            context.LineWidth = lineWidth;

            // Tangents only appear after a right click has stored a point and vector in Pressed.
            if (this.DebugEnabled && this.currentTangentPoint.HasValue && this.currentTangentVector.HasValue)
            {
                var position = this.currentTangentPoint.Value.ProjectAsVector(this.ReferenceSystem);

                // Scales the tangent componentwise by the normalized axis directions, so it is
                // flipped or stretched like the projection, then normalized to unit length.
                var unitaryDirectorVector = Vector2.Multiply(this.currentTangentVector.Value, Vector2.Normalize(this.ReferenceSystem.DirectorVector));
                unitaryDirectorVector = Vector2.Normalize(unitaryDirectorVector);

                context.SetSourceColor(Colors.Blue.ToCairoColor());
                // The blue half points along the tangent and the green half points against it,
                // each 50 pixels long.
                context.LineFromTo(position.AsPoint(), Vector2.Multiply(unitaryDirectorVector, TangentLength));
                context.Stroke();

                context.SetSourceColor(Colors.Green.ToCairoColor());
                context.LineFromTo(position.AsPoint(), Vector2.Multiply(Vector2.Negate(unitaryDirectorVector), TangentLength));
                context.Stroke();
            }
        }

        /// <summary>
        /// Checks if a specified point (x,y) is in the drawable.
        /// </summary>
        /// <param name="x">The X position of the point to check (in cartessian form).</param>
        /// <param name="y">The Y poistion of the point to check (in cartesian form).</param>
        /// <returns>True if the point is inside the curve.</returns>
        public override bool IsCollidingWith(double x, double y)
        {
            // The cheap area test runs first; the Bezier sampling only runs for points inside the
            // area.
            if (base.IsCollidingWith(x, y))
            {
                // point in cartessian form relative to the reference system
                var cartesianPoint = Vector2.Divide(Vector2.Subtract(new PointD(x, y).AsVector(), this.ReferenceSystem.CoordinatesOrigin), this.ReferenceSystem.DirectorVector).AsPoint();

                // curve points to check
                var pointsToCheck = new BezierCalcs(this.Curve);

                // The point is a hit when any curve point at this X lies within the epsilon in Y;
                // the first match becomes the hovered point.
                foreach (var point in pointsToCheck.GetPointsForX(cartesianPoint.X))
                {
                    if (Math.Abs(cartesianPoint.Y - point.Y) < CollissionEpsilon)
                    {
                        this.HoveredPoint = point;
                        return true;
                    }
                }
            }

            // Cleared on every miss, so a stale hover never survives a pointer move off the curve.
            this.HoveredPoint = null;

            return false;
        }

        /// <summary>
        /// When a mouse button is pressed on control.
        /// </summary>
        /// <param name="event">The triggered event due to mouse button.</param>
        protected override void Pressed(EventButton @event)
        {
            // Base handling runs first so the state update happens before the tangent is stored.
            base.Pressed(@event);

            if (@event.IsRightButton())
            {
                // The tangent is stored only when the last collision test found a curve point;
                // right clicks elsewhere keep the previous tangent.
                if (this.HoveredPoint.HasValue)
                {
                    var bezier = new BezierCalcs(this.Curve);
                    var tangent = bezier.GetTangent(this.HoveredPoint.Value);

                    this.currentTangentPoint = this.HoveredPoint;
                    this.currentTangentVector = tangent;
                }
            }
        }
    }
}
