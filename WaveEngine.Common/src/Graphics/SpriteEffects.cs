using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Options applied when a sprite is drawn.
    /// </summary>
    [Flags]
    public enum SpriteEffects
    {
        /// <summary>
        /// The sprite is mirrored horizontally.
        /// </summary>
        FlipHorizontally = 1,

        /// <summary>
        /// The sprite is mirrored vertically.
        /// </summary>
        FlipVertically = 2,

        /// <summary>
        /// The sprite is drawn without computing its bounding box.
        /// </summary>
        IgnoreBoundingBoxes = 4,
    }
}
