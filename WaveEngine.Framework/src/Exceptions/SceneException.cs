using System;
using WaveEngine.Common;

namespace WaveEngine.Framework.Exceptions
{
    /// <summary>
    /// Exception raised inside a scene.
    /// </summary>
    public class SceneException : WaveEngineException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SceneException"/> class.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="innerException">The exception raised by the scene.</param>
        public SceneException(Scene scene, Exception innerException)
            : base(string.Format("{0} scene: {1}", scene.GetType().Name, innerException.Message), innerException)
        {
        }
    }
}
