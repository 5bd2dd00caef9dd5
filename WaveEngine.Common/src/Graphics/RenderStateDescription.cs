using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// The complete state of the pipeline applied before drawing.
    /// </summary>
    public class RenderStateDescription
    {
        /// <summary>
        /// The rasterizer state.
        /// </summary>
        public RasterizerStateDescription RasterizerState;

        /// <summary>
        /// The blend state.
        /// </summary>
        public BlendStateDescription BlendState;

        /// <summary>
        /// The depth and stencil state.
        /// </summary>
        public DepthStencilStateDescription DepthStencilState;

        /// <summary>
        /// The scissor rectangle; an empty rectangle clips nothing.
        /// </summary>
        public Rectangle ScissorRectangle;

        /// <summary>
        /// The depth range, relative to the range of the camera.
        /// </summary>
        public DepthRange DepthRange;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderStateDescription"/> class: back
        /// faces culled, opaque, depth tested and written, over the whole depth range.
        /// </summary>
        public RenderStateDescription()
        {
            this.RasterizerState = RasterizerStates.CullBack;
            this.BlendState = BlendStates.Opaque;
            this.DepthStencilState = DepthStencilStates.Write;
            this.DepthRange = DepthRange.Default;
        }
    }
}
