using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Buffers to clear.
    /// </summary>
    [Flags]
    public enum ClearFlags
    {
        /// <summary>
        /// The color buffer.
        /// </summary>
        Target = 1,

        /// <summary>
        /// The depth buffer; the stencil buffer is cleared with it.
        /// </summary>
        Depth = 2,

        /// <summary>
        /// The depth and stencil buffers.
        /// </summary>
        DepthAndStencil = Depth,

        /// <summary>
        /// The color and depth buffers.
        /// </summary>
        DepthAndTarget = Target | Depth,

        /// <summary>
        /// Every buffer.
        /// </summary>
        All = Target | Depth,
    }
}
