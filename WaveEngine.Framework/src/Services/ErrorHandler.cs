using System;
using WaveEngine.Common;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// Service that receives the exceptions the framework captures and decides whether they are
    /// thrown again.
    /// </summary>
    public class ErrorHandler : Service
    {
        /// <summary>
        /// Occurs when an exception is captured.
        /// </summary>
        public event EventHandler<Exception> OnExceptionFired;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorHandler"/> class.
        /// </summary>
        public ErrorHandler()
        {
            this.RethrowException = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether a captured exception is thrown again.
        /// </summary>
        public bool RethrowException { get; set; }

        /// <summary>
        /// Captures an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>True when the caller must let the exception propagate.</returns>
        public bool CaptureException(Exception exception)
        {
            if (this.OnExceptionFired != null)
            {
                this.OnExceptionFired(this, exception);
            }

            return this.RethrowException;
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
        }
    }
}
