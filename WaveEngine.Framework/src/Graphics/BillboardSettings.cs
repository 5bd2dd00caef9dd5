using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Billboard settings.
    /// </summary>
    internal struct BillboardSettings
    {
        /// <summary>
        /// The size.
        /// </summary>
        public Vector2 Size;

        /// <summary>
        /// The origin.
        /// </summary>
        public Vector2 Origin;

        /// <summary>
        /// The rotation.
        /// </summary>
        public float Rotation;

        /// <summary>
        /// The position.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The axis.
        /// </summary>
        public Vector3 Axis;

        /// <summary>
        /// The color.
        /// </summary>
        public Color Color;

        /// <summary>
        /// The behavior.
        /// </summary>
        public BillboardType Behavior;

        /// <summary>
        /// The depth.
        /// </summary>
        public float Depth;
    }
}
