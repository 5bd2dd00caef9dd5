/*
 * Evaluates one cubic Bezier segment defined by a CurveModel's start point, start control, end
 * control and end point. Each axis is rewritten in power form A t³ + B t² + C t + start.
 * GetPointsAndTForX solves the x polynomial for t in [0,1] and evaluates y at each root.
 * GetTangent matches a given point to one of those roots and numerically differentiates both axes
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaveEditor.GTK.Controls.Extensions;
using WaveEditor.GTK.Controls.Models.Curves;
using WaveEngine.Common.Math;

namespace WaveEditor.GTK.Controls.Helpers
{
    using MathNet.Numerics;
    using Vector2 = WaveEngine.Common.Math.Vector2;

    internal class BezierCalcs
    {
        /// <summary>
        /// The curve's points are read on each call, so later changes to the model affect the next
        /// result.
        /// </summary>
        private readonly Models.CurveModel curve;

        public BezierCalcs(Models.CurveModel curve) => this.curve = curve;

        public Cairo.PointD[] GetPointsForX(double x) => this.GetPointsAndTForX(x).Keys.ToArray();

        public Vector2 GetTangent(Cairo.PointD point)
        {
            var result = Vector2.Zero;
            var pointsAndTs = this.GetPointsAndTForX(point.X);

            // The first candidate whose y lies within 0.1 of point.Y is taken. If none matches,
            // the method returns Vector2.Zero.
            KeyValuePair<Cairo.PointD, double>? parameter = pointsAndTs.Select(p => (KeyValuePair<Cairo.PointD, double>?)p).FirstOrDefault(p => Math.Abs(p.Value.Key.Y - point.Y) < 0.1);

            if (parameter.HasValue)
            {
                var xCoefficients = this.GetCubicBezierCoefficients(TargetCoordinate.X);

                // The constant start term is left out because it does not change the derivative.
                Func<double, double> xDerivative = tx => xCoefficients.Item1 * Math.Pow(tx, 3) + xCoefficients.Item2 * Math.Pow(tx, 2) + xCoefficients.Item3 * tx;

                var dx = Differentiate.FirstDerivative(xDerivative, parameter.Value.Value);

                var yCoefficients = this.GetCubicBezierCoefficients(TargetCoordinate.Y);

                Func<double, double> yDerivative = ty => yCoefficients.Item1 * Math.Pow(ty, 3) + yCoefficients.Item2 * Math.Pow(ty, 2) + yCoefficients.Item3 * ty;

                var dy = Differentiate.FirstDerivative(yDerivative, parameter.Value.Value);

                result = new Cairo.PointD(dx, dy).AsVector();
                // The tangent is scaled to unit length, so only its direction is kept.
                result.Normalize();
            }

            return result;
        }

        /// <summary>
        /// Analytic derivative of the Bernstein form for one axis; at t = 0 it reduces to 3(p1 -
        /// p0).
        /// </summary>
        private double computeBezierDerivative(double t, double p0, double p1, double p2, double p3)
        {
            var s = 1 - t;

            return 3 * s * s * (p1 - p0) + 6 * t * s * (p2 - p1) + 3 * t * t * (p3 - p2);
        }

        /// <summary>
        /// Setting x(t) equal to x gives A t³ + B t² + C t + (start - x) = 0. Dividing by A yields
        /// the monic form that Cubic.RealRoots takes as (constant, linear, quadratic) coefficients.
        /// </summary>
        private Dictionary<Cairo.PointD, double> GetPointsAndTForX(double x)
        {
            var pointsAndT = new Dictionary<Cairo.PointD, double>();
            var xCoefficients = this.GetCubicBezierCoefficients(TargetCoordinate.X);
            var roots = MathNet.Numerics.RootFinding.Cubic.RealRoots(
                (this.curve.StartPoint.Point.X - x) / xCoefficients.Item1,
                xCoefficients.Item3 / xCoefficients.Item1,
                xCoefficients.Item2 / xCoefficients.Item1);

            var yCoefficients = this.GetCubicBezierCoefficients(TargetCoordinate.Y);

            // When A is zero the division above is by zero, so the quadratic path is used. The
            // cubic roots are used only when A is nonzero.
            var rootsArray = xCoefficients.Item1 == 0
                ? GetQuadraticRealRoots(this.curve.StartPoint.Point.X - x, xCoefficients.Item3, xCoefficients.Item2)
                : new[] { roots.Item1, roots.Item2, roots.Item3 };

            // Iterate through all the roots
            for (int i = 0; i < 3; i++)
            {
                var r = rootsArray[i];

                // Check for a valid bezier result
                if (!double.IsNaN(r) && !(r < 0 || r > 1))
                {
                    var t2 = r * r;
                    var t3 = t2 * r;

                    // Calculate the Bezier Y value
                    var y = yCoefficients.Item1 * t3 + yCoefficients.Item2 * t2 + yCoefficients.Item3 * r + this.curve.StartPoint.Point.Y;

                    // Points are keyed by (x, y), so two roots yielding the same point keep only
                    // the later t.
                    var point = new Cairo.PointD(x, y);

                    if (pointsAndT.ContainsKey(point))
                    {
                        pointsAndT.Remove(point);
                    }

                    pointsAndT.Add(point, r);
                }
            }

            return pointsAndT;
        }

        /// <summary>
        /// Power-basis coefficients: C = 3(b - a), B = 3(c - b) - C, A = d - a - C - B. For evenly
        /// spaced 0, 1, 2, 3 this gives C = 3, B = 0, A = 0, so x(t) = 3t, and x = 1.5 is solved
        /// linearly to t = 0.5.
        /// </summary>
        private Tuple<double, double, double> GetCubicBezierCoefficients(TargetCoordinate targetCoordinate)
        {
            double a = targetCoordinate == TargetCoordinate.X ? this.curve.StartPoint.Point.X : this.curve.StartPoint.Point.Y;
            double b = targetCoordinate == TargetCoordinate.X ? this.curve.StartControlPoint.Point.X : this.curve.StartControlPoint.Point.Y;
            double c = targetCoordinate == TargetCoordinate.X ? this.curve.EndControlPoint.Point.X : this.curve.EndControlPoint.Point.Y;
            double d = targetCoordinate == TargetCoordinate.X ? this.curve.EndPoint.Point.X : this.curve.EndPoint.Point.Y;

            var n1 = 3 * (b - a);
            var n2 = 3 * (c - b) - n1;

            return new Tuple<double, double, double>(d - a - n1 - n2, n2, n1);
        }

        /// <summary>
        /// Real roots of c2*t^2 + c1*t + c0 = 0, falling back to the linear case when c2 is zero.
        /// Missing roots are NaN.
        /// </summary>
        private static double[] GetQuadraticRealRoots(double c0, double c1, double c2)
        {
            if (c2 == 0)
            {
                return new[] { -c0 / c1, double.NaN, double.NaN };
            }

            // A negative discriminant makes the square root NaN, so both roots come out NaN and
            // are then filtered out.
            var sqrt = Math.Sqrt(c1 * c1 - 4 * c2 * c0);
            return new[] { (-c1 + sqrt) / (2 * c2), (-c1 - sqrt) / (2 * c2), double.NaN };
        }

        private enum TargetCoordinate
        {
            X,
            Y
        }
    }
}
