using System;
using WaveEngine.Common;

namespace WaveEngine.Framework.Exceptions
{
    /// <summary>
    /// Exception raised inside a scene behavior.
    /// </summary>
    public class SceneBehaviorException : WaveEngineException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SceneBehaviorException"/> class.
        /// </summary>
        /// <param name="sceneBehavior">The scene behavior.</param>
        /// <param name="innerException">The exception raised by the scene behavior.</param>
        public SceneBehaviorException(SceneBehavior sceneBehavior, Exception innerException)
            : base(string.Format("{0} scene behavior: {1}", sceneBehavior.Name, innerException.Message), innerException)
        {
        }
    }
}
