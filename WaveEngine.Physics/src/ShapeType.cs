namespace WaveEngine.Physics
{
    /// <summary>
    /// Shape type enum, indicates PhysicsShape type
    /// </summary>
    public enum ShapeType
    {
        /// <summary>
        /// It indicates Rectangle Shape type.
        /// </summary>
        Rectangle,

        /// <summary>
        /// It indicates Circle Shape type.
        /// </summary>
        Circle,

        /// <summary>
        /// It indicates Ellipse Shape type.
        /// </summary>
        Ellipse,

        /// <summary>
        /// It indicates Polygon Shape type.
        /// </summary>
        Polygon,

        /// <summary>
        /// It indicates Box Shape type.
        /// </summary>
        Box,

        /// <summary>
        /// It indicates Sphere Shape type.
        /// </summary>
        Sphere,

        /// <summary>
        /// It indicates Capsule Shape type.
        /// </summary>
        Capsule,

        /// <summary>
        /// It indicates Cone Shape type.
        /// </summary>
        Cone,

        /// <summary>
        /// It indicates Cylinder Shape type.
        /// </summary>
        Cylinder,

        /// <summary>
        /// It indicates Mobile Shape type.
        /// </summary>
        MobileMesh,
        
        /// <summary>
        /// It indicates Texture Shape type.
        /// </summary>
        Texture,      

        /// <summary>
        /// It indicates Static Shape type.
        /// </summary>
        StaticMesh,
    }
}
