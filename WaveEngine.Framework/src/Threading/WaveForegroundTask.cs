namespace WaveEngine.Framework.Threading
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs work on the engine's update thread.
    /// </summary>
    public static class WaveForegroundTask
    {
        /// <summary>
        /// Queues an action to run on the engine's update thread, at its next update.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>The task that completes when the action has run.</returns>
        public static Task Run(Action action)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, ForegroundTaskScheduler.Foreground);
        }
    }
}
