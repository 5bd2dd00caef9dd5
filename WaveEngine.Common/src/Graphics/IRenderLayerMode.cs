namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// The presets that set the render state of a render layer.
    /// </summary>
    public interface IRenderLayerMode
    {
        /// <summary>
        /// Gets or sets the rasterizer preset.
        /// </summary>
        RasterizeStateEnum RasterizeMode { get; set; }

        /// <summary>
        /// Gets or sets the blend preset.
        /// </summary>
        BlendStateEnum BlendMode { get; set; }

        /// <summary>
        /// Gets or sets the depth preset.
        /// </summary>
        DepthStencilStateEnum DepthStencilMode { get; set; }
    }
}
