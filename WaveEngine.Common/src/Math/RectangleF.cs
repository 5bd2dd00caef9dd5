using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A rectangle with float position and size; X and Y are its top-left corner and Y grows
    /// downwards, as on screen.
    /// </summary>
    [DataContract]
    public struct RectangleF
    {
        /// <summary>
        /// The X coordinate of the top-left corner.
        /// </summary>
        [DataMember]
        public float X;

        /// <summary>
        /// The Y coordinate of the top-left corner.
        /// </summary>
        [DataMember]
        public float Y;

        /// <summary>
        /// The width.
        /// </summary>
        [DataMember]
        public float Width;

        /// <summary>
        /// The height.
        /// </summary>
        [DataMember]
        public float Height;

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleF"/> struct.
        /// </summary>
        /// <param name="x">The X coordinate of the top-left corner.</param>
        /// <param name="y">The Y coordinate of the top-left corner.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public RectangleF(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets the rectangle with every value 0.
        /// </summary>
        public static RectangleF Empty => default(RectangleF);

        /// <summary>
        /// Gets the X coordinate of the left side.
        /// </summary>
        public float Left => this.X;

        /// <summary>
        /// Gets the X coordinate of the right side.
        /// </summary>
        public float Right => this.X + this.Width;

        /// <summary>
        /// Gets the Y coordinate of the top side.
        /// </summary>
        public float Top => this.Y;

        /// <summary>
        /// Gets the Y coordinate of the bottom side.
        /// </summary>
        public float Bottom => this.Y + this.Height;

        /// <summary>
        /// Whether this rectangle and another overlap; rectangles that only share an edge do not.
        /// </summary>
        /// <param name="value">The other rectangle.</param>
        /// <returns>True when they overlap.</returns>
        public bool Intersects(RectangleF value)
        {
            return value.Left < this.Right && this.Left < value.Right && value.Top < this.Bottom && this.Top < value.Bottom;
        }
    }
}
