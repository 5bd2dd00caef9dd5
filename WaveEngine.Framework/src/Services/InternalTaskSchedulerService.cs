/*
 * Records the thread that runs Initialize. Each Update drains the pending tasks of the foreground
 * task scheduler, with IsRunning true only while that call is in progress.
 */
namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Threading;

    internal class InternalTaskSchedulerService : UpdatableService
    {
        internal bool IsRunning = false;

        internal int ForegroundThreadId;

        /// <summary>
        /// Optional. When it is null, Update only toggles IsRunning.
        /// </summary>
        internal ForegroundTaskScheduler ForegroundTaskScheduler { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            // Holds the managed ID of the thread that ran Initialize, which may differ from the
            // thread calling Update.
            this.ForegroundThreadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Update the logical state of the schdeler
        /// </summary>
        public override void Update(TimeSpan gameTime)
        {
            this.IsRunning = true;

            // Executes any pending tasks of the foreground task scheduler.
            if (this.ForegroundTaskScheduler != null)
            {
                this.ForegroundTaskScheduler.ExecuteTasks();
            }

            this.IsRunning = false;
        }
    }
}
