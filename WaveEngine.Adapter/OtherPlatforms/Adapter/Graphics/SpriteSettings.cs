namespace WaveEngine.Adapter.Graphics
{
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Structure that stores a sprite settings
    /// </summary>
    internal struct SpriteSettings
    {
        /// <summary>
        /// position and size in texture coordinates (normalized)
        /// </summary>
        public Vector4 Source;

        /// <summary>
        /// Position and size in screen coordinates
        /// </summary>
        public Vector4 Destination;

        /// <summary>
        /// Center of rotation
        /// </summary>
        public Vector2 Origin;

        /// <summary>
        /// Angle in radians
        /// </summary>
        public float Rotation;

        /// <summary>
        /// depth in screen space
        /// </summary>
        public float Depth;

        /// <summary>
        /// rendering effect
        /// </summary>
        public SpriteEffects Effects;

        /// <summary>
        /// sprite color
        /// </summary>
        public Color Color;
    }
}
