namespace WaveEngine.Common.Shared.Graphics
{
    /// <summary>
    /// Predefined model type.
    /// </summary>
    public enum ModelType : byte
    {
        /// <summary>
        /// The custom
        /// </summary>
        Custom = 0,

        /// <summary>
        /// The capsule
        /// </summary>
        Capsule,

        /// <summary>
        /// The cone
        /// </summary>
        Cone,

        /// <summary>
        /// The cube
        /// </summary>
        Cube,

        /// <summary>
        /// The cylinder
        /// </summary>
        Cylinder,

        /// <summary>
        /// The plane
        /// </summary>
        Plane,

        /// <summary>
        /// The pyramid
        /// </summary>
        Pyramid,

        /// <summary>
        /// The sphere
        /// </summary>
        Sphere,

        /// <summary>
        /// The teapot
        /// </summary>
        Teapot,

        /// <summary>
        /// The torus
        /// </summary>
        Torus,
    }
}
