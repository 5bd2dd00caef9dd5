using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Sprite settings.
    /// </summary>
    internal struct SpriteSettings
    {
        /// <summary>
        /// The source.
        /// </summary>
        public Vector4 Source;

        /// <summary>
        /// The destination.
        /// </summary>
        public Vector4 Destination;

        /// <summary>
        /// The texture size.
        /// </summary>
        public Vector2 TextureSize;

        /// <summary>
        /// The origin.
        /// </summary>
        public Vector2 Origin;

        /// <summary>
        /// The rotation.
        /// </summary>
        public float Rotation;

        /// <summary>
        /// The depth.
        /// </summary>
        public float Depth;

        /// <summary>
        /// The effects.
        /// </summary>
        public SpriteEffects Effects;

        /// <summary>
        /// The color.
        /// </summary>
        public Color Color;

        /// <summary>
        /// Whether the sprite matrix is used.
        /// </summary>
        public bool UseMatrix;

        /// <summary>
        /// The sprite matrix.
        /// </summary>
        public Matrix SpriteMatrix;
    }
}
