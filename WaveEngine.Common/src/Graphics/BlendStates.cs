namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Predefined blend states.
    /// </summary>
    public static class BlendStates
    {
        /// <summary>
        /// No blending: the source replaces the destination.
        /// </summary>
        public static readonly BlendStateDescription Opaque = Create(false, Blend.One, Blend.Zero);

        /// <summary>
        /// Blending of premultiplied alpha: source plus destination weighted by one minus the
        /// source alpha.
        /// </summary>
        public static readonly BlendStateDescription AlphaBlend = Create(true, Blend.One, Blend.InverseSourceAlpha);

        /// <summary>
        /// Additive blending: source weighted by its alpha plus destination.
        /// </summary>
        public static readonly BlendStateDescription Additive = Create(true, Blend.SourceAlpha, Blend.One);

        /// <summary>
        /// Blending of non premultiplied alpha: source weighted by its alpha plus destination
        /// weighted by one minus the source alpha.
        /// </summary>
        public static readonly BlendStateDescription NonPremultiplied = Create(true, Blend.SourceAlpha, Blend.InverseSourceAlpha);

        /// <summary>
        /// Creates a blend state that writes every channel and blends color and alpha alike.
        /// </summary>
        /// <param name="enable">Whether blending is enabled.</param>
        /// <param name="source">The source factor.</param>
        /// <param name="destination">The destination factor.</param>
        /// <returns>The blend state.</returns>
        private static BlendStateDescription Create(bool enable, Blend source, Blend destination)
        {
            BlendStateDescription description = default(BlendStateDescription);
            description.RenderTarget0.BlendEnable = enable;
            description.RenderTarget0.SourceBlendColor = source;
            description.RenderTarget0.DestinationBlendColor = destination;
            description.RenderTarget0.BlendOperationColor = BlendOperation.Add;
            description.RenderTarget0.SourceBlendAlpha = source;
            description.RenderTarget0.DestinationBlendAlpha = destination;
            description.RenderTarget0.BlendOperationAlpha = BlendOperation.Add;
            description.RenderTarget0.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue | ColorWriteChannels.Alpha;
            return description;
        }
    }
}
