namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Predefined depth and stencil states. None of them uses the stencil buffer.
    /// </summary>
    public static class DepthStencilStates
    {
        /// <summary>
        /// Depth is neither tested nor written.
        /// </summary>
        public static readonly DepthStencilStateDescription None = Create(false, false);

        /// <summary>
        /// Depth is tested but not written.
        /// </summary>
        public static readonly DepthStencilStateDescription Read = Create(true, false);

        /// <summary>
        /// Depth is tested and written.
        /// </summary>
        public static readonly DepthStencilStateDescription Write = Create(true, true);

        /// <summary>
        /// Creates a depth state with a less-or-equal depth test and the stencil disabled.
        /// </summary>
        /// <param name="depthEnable">Whether depth is tested.</param>
        /// <param name="depthWrite">Whether depth is written.</param>
        /// <returns>The depth stencil state.</returns>
        private static DepthStencilStateDescription Create(bool depthEnable, bool depthWrite)
        {
            DepthStencilOperationDescription face = default(DepthStencilOperationDescription);
            face.StencilFailOperation = StencilOperation.Keep;
            face.StencilDepthFailOperation = StencilOperation.Keep;
            face.StencilPassOperation = StencilOperation.Keep;
            face.StencilFunction = ComparisonFunction.Always;

            DepthStencilStateDescription description = default(DepthStencilStateDescription);
            description.DepthEnable = depthEnable;
            description.DepthWriteMask = depthWrite;
            description.DepthFunction = ComparisonFunction.LessEqual;
            description.StencilEnable = false;
            description.StencilReadMask = byte.MaxValue;
            description.StencilWriteMask = byte.MaxValue;
            description.FrontFace = face;
            description.BackFace = face;
            description.StencilReference = 0;
            return description;
        }
    }
}
