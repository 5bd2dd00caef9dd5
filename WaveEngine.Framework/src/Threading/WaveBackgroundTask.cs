namespace WaveEngine.Framework.Threading
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs work on the engine's background thread. The project upgrader rewrites the older
    /// task scheduler calls of game code to this.
    /// </summary>
    public static class WaveBackgroundTask
    {
        /// <summary>
        /// Queues an action to run on the engine's background thread, after the actions queued
        /// before it.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>The task that completes when the action has run.</returns>
        public static Task Run(Action action)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, BackgroundTaskScheduler.Background);
        }
    }
}
