using System;

namespace WaveEngine.Common.System
{
    /// <summary>
    /// Stopwatch interface
    /// </summary>
    public interface IStopwatch : IDisposable
    {
        /// <summary>
        /// Gets the elapsed milliseconds.
        /// </summary>
        /// <value>
        /// The elapsed milliseconds.
        /// </value>
        double ElapsedMilliseconds { get; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
    }
}
