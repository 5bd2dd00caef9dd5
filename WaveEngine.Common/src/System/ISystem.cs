using System;

namespace WaveEngine.Common.System
{
    /// <summary>
    /// System class
    /// </summary>
    public interface ISystem : IDisposable
    {
        /// <summary>
        /// Starts the stopwatch.
        /// </summary>
        /// <returns>Stop watch</returns>
        IStopwatch StartStopwatch();

        /// <summary>
        /// Sets the task context.
        /// </summary>
        void SetTaskContext();

        /// <summary>
        /// Begins the task.
        /// </summary>
        void BeginTask();

        /// <summary>
        /// Ends the task.
        /// </summary>
        void EndTask();
    }
}
