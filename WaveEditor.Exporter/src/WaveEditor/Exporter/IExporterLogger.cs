using System;

namespace WaveEditor.Exporter
{
    /// <summary>
    /// Exporter logger interface.
    /// </summary>
    public interface IExporterLogger
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogMessage(string message);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogError(string message);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void LogError(Exception exception);

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogWarning(string message);
    }
}
