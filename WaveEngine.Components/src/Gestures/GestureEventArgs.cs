namespace WaveEngine.Components.Gestures
{
    using System;
    using WaveEngine.Common.Math;

    /// <summary>
    /// The touch of a gesture.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GestureEventArgs"/> class.
        /// </summary>
        /// <param name="position">The world position touched.</param>
        public GestureEventArgs(Vector2 position)
        {
            this.Position = position;
        }

        /// <summary>
        /// Gets the world position touched.
        /// </summary>
        public Vector2 Position { get; private set; }
    }
}
