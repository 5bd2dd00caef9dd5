namespace WaveEngine.Framework.Graphics
{
    using System.Collections.Generic;

    /// <summary>
    /// Camera lens and image effects association.
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// The temporal render targets, internal use
        /// </summary>
        private List<WaveEngine.Common.Graphics.RenderTarget> tempRenderTargets;

        /// <summary>
        /// The temporal render target index, internal use
        /// </summary>
        private int tempRTindex = 0;

        /// <summary>
        /// The lens collection
        /// </summary>
        protected internal List<Lens> Lenses;
    }
}
