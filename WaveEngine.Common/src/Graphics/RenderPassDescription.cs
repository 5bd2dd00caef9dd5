namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Pairs the frame buffer to render into with the value it is cleared to first.
    /// </summary>
    public struct RenderPassDescription
    {
        public RenderPassDescription(FrameBuffer frameBuffer, ClearValue clearValue)
        {
            this.FrameBuffer = frameBuffer;
            this.ClearValue = clearValue;
        }

        /// <summary>
        /// FrameBuffer for render pass
        /// </summary>
        public FrameBuffer FrameBuffer;

        /// <summary>
        /// Color value to clear before rendering.
        /// </summary>
        public ClearValue ClearValue;
    }
}
