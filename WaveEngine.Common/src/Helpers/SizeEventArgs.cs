using System;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Size EventArgs
    /// </summary>
    public class SizeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SizeEventArgs"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public SizeEventArgs(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public int Height { get; private set; }
    }
}
