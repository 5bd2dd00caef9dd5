namespace WaveEngine.Framework
{
    /// <summary>
    /// Entity types
    /// </summary>
    public enum EntityTypes
    {
        /// <summary>
        /// Entity with a model
        /// </summary>
        Model,

        /// <summary>
        /// Entity with a camera
        /// </summary>
        Camera,

        /// <summary>
        /// Entity with a light
        /// </summary>
        Light,
    }
}
