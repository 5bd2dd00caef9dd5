using System;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// The editor's log: each entry goes to the console output as one line that starts with its
    /// level in capitals (DEBUG, INFO, WARNING, ERROR), the tag of its source and the text. The
    /// editor's console panel reads that output through <see cref="ConsoleRedirectWriter"/>.
    /// </summary>
    public class LogService
    {
        /// <summary>
        /// The levels of an entry, from the least to the most severe.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogService"/> class.
        /// </summary>
        public LogService()
        {
            this.ConsoleLogLevel = LogLevel.Info;
        }

        /// <summary>
        /// Gets or sets the least severe level written; entries below it are dropped.
        /// </summary>
        public LogLevel ConsoleLogLevel { get; set; }

        /// <summary>
        /// Writes an entry.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="tag">The tag of the source.</param>
        /// <param name="message">The text.</param>
        public void Write(LogLevel level, string tag, string message)
        {
            if (level < this.ConsoleLogLevel)
            {
                return;
            }

            Console.WriteLine("{0:HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level.ToString().ToUpperInvariant(), tag, message);
        }

        /// <summary>
        /// Writes a debug entry.
        /// </summary>
        /// <param name="tag">The tag of the source.</param>
        /// <param name="message">The text.</param>
        public void WriteDebug(string tag, string message)
        {
            this.Write(LogLevel.Debug, tag, message);
        }

        /// <summary>
        /// Writes an information entry.
        /// </summary>
        /// <param name="tag">The tag of the source.</param>
        /// <param name="message">The text.</param>
        public void WriteInfo(string tag, string message)
        {
            this.Write(LogLevel.Info, tag, message);
        }

        /// <summary>
        /// Writes a warning entry.
        /// </summary>
        /// <param name="tag">The tag of the source.</param>
        /// <param name="message">The text.</param>
        public void WriteWarning(string tag, string message)
        {
            this.Write(LogLevel.Warning, tag, message);
        }

        /// <summary>
        /// Writes an error entry.
        /// </summary>
        /// <param name="tag">The tag of the source.</param>
        /// <param name="message">The text.</param>
        public void TraceError(string tag, string message)
        {
            this.Write(LogLevel.Error, tag, message);
        }

        /// <summary>
        /// Writes an error entry with an exception's type, text and stack trace.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void PublishException(Exception exception)
        {
            this.Write(LogLevel.Error, exception.GetType().Name, exception.ToString());
        }
    }
}
