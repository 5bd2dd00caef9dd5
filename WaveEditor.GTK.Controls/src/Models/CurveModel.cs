using System;
using WaveEditor.GTK.Controls.Models.Curves;

namespace WaveEditor.GTK.Controls.Models
{
    /// <summary>
    /// <para>
    /// Define a curve for animation vector.
    /// </para>
    /// </summary>
    internal class CurveModel
    {
        /// <summary>
        /// Initial value.
        /// </summary>
        public KeyPoint StartPoint { get; set; }
        /// <summary>
        /// Final value.
        /// </summary>
        public KeyPoint EndPoint { get; set; }

        /// <summary>
        /// Out control point.
        /// </summary>
        public ControlPoint StartControlPoint
        {
            get
            {
                // Null when no start point is set.
                return StartPoint?.OutControlPoint;
            }
        }

        /// <summary>
        /// In control point.
        /// </summary>
        public ControlPoint EndControlPoint
        {
            get
            {
                return EndPoint?.InControlPoint;
            }
        }

        /// <summary>
        /// Fixed at construction, so each instance keeps one id for its lifetime.
        /// </summary>
        private readonly Guid identifier = Guid.NewGuid();
        /// <summary>
        /// Unique Id.
        /// </summary>
        public Guid Identifier
        {
            get
            {
                return this.identifier;
            }
        }
    }
}
