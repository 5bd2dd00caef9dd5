using System;
using WaveEngine.Common;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Exceptions
{
    /// <summary>
    /// Exception raised while a layer renders.
    /// </summary>
    public class LayerException : WaveEngineException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayerException"/> class.
        /// </summary>
        /// <param name="layer">The render layer.</param>
        /// <param name="innerException">The exception raised while rendering.</param>
        public LayerException(RenderLayer layer, Exception innerException)
            : base(string.Format("{0} layer: {1}", layer.Name, innerException.Message), innerException)
        {
        }
    }
}
