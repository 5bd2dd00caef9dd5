namespace WaveEngine.Framework.Graphics
{
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;

    /// <summary>
    /// A colored segment, as the line batches draw it. A 2D line keeps its depth in Z.
    /// </summary>
    public struct Line
    {
        /// <summary>
        /// The start point.
        /// </summary>
        public Vector3 StartPoint;

        /// <summary>
        /// The end point.
        /// </summary>
        public Vector3 EndPoint;

        /// <summary>
        /// The color.
        /// </summary>
        public Color Color;

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> struct.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="color">The color.</param>
        public Line(Vector3 startPoint, Vector3 endPoint, Color color)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            this.Color = color;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> struct from 2D points.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth of both points.</param>
        public Line(Vector2 startPoint, Vector2 endPoint, Color color, float depth = 0)
        {
            this.StartPoint = new Vector3(startPoint.X, startPoint.Y, depth);
            this.EndPoint = new Vector3(endPoint.X, endPoint.Y, depth);
            this.Color = color;
        }

        /// <summary>
        /// Compares two lines.
        /// </summary>
        /// <param name="value1">The first line.</param>
        /// <param name="value2">The second line.</param>
        /// <returns>True if the points and colors are equal.</returns>
        public static bool operator ==(Line value1, Line value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Compares two lines.
        /// </summary>
        /// <param name="value1">The first line.</param>
        /// <param name="value2">The second line.</param>
        /// <returns>True if the points or colors differ.</returns>
        public static bool operator !=(Line value1, Line value2)
        {
            return !value1.Equals(value2);
        }

        /// <summary>
        /// Compares with another line.
        /// </summary>
        /// <param name="other">The other line.</param>
        /// <returns>True if the points and colors are equal.</returns>
        private bool Equals(Line other)
        {
            return this.StartPoint == other.StartPoint && this.EndPoint == other.EndPoint && this.Color == other.Color;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is Line && this.Equals((Line)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.StartPoint.GetHashCode() ^ (this.EndPoint.GetHashCode() * 397) ^ this.Color.GetHashCode();
        }
    }
}
