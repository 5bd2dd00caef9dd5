using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Color channels written to the render target.
    /// </summary>
    [Flags]
    public enum ColorWriteChannels
    {
        /// <summary>
        /// The red channel.
        /// </summary>
        Red = 1,

        /// <summary>
        /// The green channel.
        /// </summary>
        Green = 2,

        /// <summary>
        /// The blue channel.
        /// </summary>
        Blue = 4,

        /// <summary>
        /// The alpha channel.
        /// </summary>
        Alpha = 8,
    }
}
