using WaveEngine.Common.Math;

namespace WaveEngine.Common.Input
{
    /// <summary>
    /// One touch point of the touch panel.
    /// </summary>
    public struct TouchLocation
    {
        /// <summary>
        /// Identifier of the touch, kept while the touch lasts.
        /// </summary>
        public int Id;

        /// <summary>
        /// Position in screen pixels.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// Pressed when the touch is new, Moved while it lasts, Release once it has been lifted.
        /// </summary>
        public TouchLocationState State;
    }
}
