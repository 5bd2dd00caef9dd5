/*
 * Converts between Cairo points and engine Vector2, selects rectangles containing a point, and
 * maps points through a ReferenceSystem2.
 */
using System.Collections.Generic;
using WaveEditor.GTK.Controls.Models;
using WaveEngine.Common.Math;

namespace WaveEditor.GTK.Controls.Extensions
{
    public static class PointExtensions
    {
        /// <summary>
        /// Matching rectangles are returned in input order, with edges counted as inside; the
        /// result is empty when none match.
        /// </summary>
        public static Cairo.Rectangle[] SelectContainedIn(this Cairo.Point point, params Cairo.Rectangle[] rectangles)
        {
            var containedIn = new List<Cairo.Rectangle>();

            foreach (var rectangle in rectangles)
            {
                if (rectangle.Contains(point))
                {
                    containedIn.Add(rectangle);
                }
            }

            return containedIn.ToArray();
        }

        /// <summary>
        /// The double coordinates are narrowed to float, so precision may drop.
        /// </summary>
        internal static Vector2 AsVector(this Cairo.PointD origin) => new Vector2((float)origin.X, (float)origin.Y);

        /// <summary>
        /// Returns destination minus origin: from (1,1) to (4,5) gives (3,4).
        /// </summary>
        internal static Vector2 GetVectorTo(this Cairo.PointD origin, Cairo.PointD destination) =>
            new Vector2((float)(destination.X - origin.X), (float)(destination.Y - origin.Y));

        internal static Cairo.PointD NegateX(this Cairo.PointD point) => new Cairo.PointD(-point.X, point.Y);

        internal static Cairo.PointD NegateY(this Cairo.PointD point) => new Cairo.PointD(point.X, -point.Y);

        internal static Cairo.PointD ProjectAsPoint(this Cairo.PointD point, ReferenceSystem2 referenceSystem) =>
            point.ProjectAsVector(referenceSystem).AsPoint();

        /// <summary>
        /// The point is scaled component-wise by DirectorVector, then offset by CoordinatesOrigin.
        /// Point (2,3), director (1,-1) and origin (10,20) give (12,17).
        /// </summary>
        internal static Vector2 ProjectAsVector(this Cairo.PointD point, ReferenceSystem2 referenceSystem) =>
            Vector2.Add(referenceSystem.CoordinatesOrigin, Vector2.Multiply(point.AsVector(), referenceSystem.DirectorVector));

        internal static string AsString(this Cairo.PointD point) => $"({point.X}, {point.Y})";
    }
}
