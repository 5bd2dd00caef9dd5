namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Deferred lighting passes.
    /// </summary>
    public enum DeferredLightingPass
    {
        /// <summary>
        /// G-buffer pass.
        /// </summary>
        GBufferPass,

        /// <summary>
        /// Forward pass.
        /// </summary>
        ForwardPass,
    }
}
