namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// How a billboard faces the camera.
    /// </summary>
    public enum BillboardType
    {
        /// <summary>
        /// The billboard always faces the camera.
        /// </summary>
        Sprite,

        /// <summary>
        /// The billboard turns to the camera only around its axis.
        /// </summary>
        Oriented,
    }
}
