using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Class used to pass information to graphic cards about how vertex of object should be rasterized and how to render to graphic card buffers.
    /// </summary>
    public abstract class PipelineState : IDisposable
    {
        /// <summary>
        /// Free unmanaged objects.
        /// </summary>
        public abstract void Dispose();
    }
}
