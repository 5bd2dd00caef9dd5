using System;

namespace WaveEngine.Common
{
    /// <summary>
    /// Represents errors that occur during WaveEngine framework.
    /// </summary>
    public class WaveEngineException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.Common.WaveEngineException"/> class.
        /// </summary>
        public WaveEngineException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.Common.WaveEngineException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public WaveEngineException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.Common.WaveEngineException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public WaveEngineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
