namespace WaveEngine.Framework.Graphics
{
    using System;
    using Managers;

    /// <summary>
    /// Render event arguments.
    /// </summary>
    public class RenderEventArgs : EventArgs
    {
        /// <summary>
        /// Active render manager.
        /// </summary>
        public RenderManager RenderManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderEventArgs" /> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public RenderEventArgs(RenderManager renderManager)
        {
            // Holds the render manager that was active when the event was raised.
            this.RenderManager = renderManager;
        }
    }
}
