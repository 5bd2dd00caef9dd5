namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Predefined rasterizer states, solid and with clockwise front faces.
    /// </summary>
    public static class RasterizerStates
    {
        /// <summary>
        /// Back faces, which wind counter-clockwise, are culled.
        /// </summary>
        public static readonly RasterizerStateDescription CullBack = Create(CullMode.CullCounterClockwiseFace);

        /// <summary>
        /// Front faces, which wind clockwise, are culled.
        /// </summary>
        public static readonly RasterizerStateDescription CullFront = Create(CullMode.CullClockwiseFace);

        /// <summary>
        /// No face is culled.
        /// </summary>
        public static readonly RasterizerStateDescription None = Create(CullMode.None);

        /// <summary>
        /// Creates a rasterizer state from the default one with the given cull mode.
        /// </summary>
        /// <param name="cullMode">The cull mode.</param>
        /// <returns>The rasterizer state.</returns>
        private static RasterizerStateDescription Create(CullMode cullMode)
        {
            RasterizerStateDescription description = RasterizerStateDescription.Default;
            description.CullMode = cullMode;
            return description;
        }
    }
}
