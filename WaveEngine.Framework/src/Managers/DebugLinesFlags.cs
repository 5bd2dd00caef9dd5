using System;

namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Debug lines flags.
    /// </summary>
    [Flags]
    public enum DebugLinesFlags
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Bounding boxes.
        /// </summary>
        BoundingBox = 1,

        /// <summary>
        /// Alpha opacity debugging.
        /// </summary>
        DebugAlphaOpacity = 2,

        /// <summary>
        /// 2D physics.
        /// </summary>
        Physics2D = 4,

        /// <summary>
        /// 3D physics.
        /// </summary>
        Physics3D = 8,

        /// <summary>
        /// Bones.
        /// </summary>
        Bones = 16,

        /// <summary>
        /// All.
        /// </summary>
        All = -1,
    }
}
