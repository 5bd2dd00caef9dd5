/*
 * A curve key point with optional incoming and outgoing handles and a handle mode that starts as
 * Mirrored. It gets a Guid identifier at construction that never changes, so equal positions can
 * still be told apart.
 */
using System;
using WaveEditor.GTK.Controls.Extensions;

namespace WaveEditor.GTK.Controls.Models.Curves
{
    public class KeyPoint
    {
        private readonly Guid identifier = Guid.NewGuid();

        public KeyPoint() => this.HandleMode = HandleMode.Mirrored;

        public Guid Identifier => this.identifier;

        public Cairo.PointD Point { get; set; }

        public ControlPoint InControlPoint { get; set; }

        public ControlPoint OutControlPoint { get; set; }

        public HandleMode HandleMode { get; set; }

        /// <summary>
        /// Uses exact PointD equality against either handle. A null handle does not match.
        /// </summary>
        public bool HasControlPoint(Cairo.PointD point) =>
            this.InControlPoint?.Point.Equals(point) == true ||
            this.OutControlPoint?.Point.Equals(point) == true;

        public override string ToString() => $"Point: {Point.AsString()}; In: {InControlPoint}; Out: {OutControlPoint}";
    }
}
