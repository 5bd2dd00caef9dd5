namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Platform render state: applies blend, depth-stencil, rasterizer, viewport and scissor
    /// states, skipping those that have not changed.
    /// </summary>
    public interface IRenderState
    {
        /// <summary>
        /// Gets or sets a value indicating whether the viewport must be applied again.
        /// </summary>
        bool InvalidatedViewport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scissor rectangle must be applied again.
        /// </summary>
        bool InvalidatedScissorRectangle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rasterizer state must be applied again.
        /// </summary>
        bool InvalidatedRasterizerDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blend state must be applied again.
        /// </summary>
        bool InvalidatedBlendDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the depth-stencil state must be applied again.
        /// </summary>
        bool InvalidatedDepthStencilDescription { get; set; }

        /// <summary>
        /// Applies a render state.
        /// </summary>
        /// <param name="description">The render state.</param>
        /// <param name="viewport">The viewport.</param>
        /// <param name="depthRange">The depth range.</param>
        void Apply(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange);
    }
}
