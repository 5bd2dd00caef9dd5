namespace WaveEngine.Framework.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using WaveEngine.Common;
    using WaveEngine.Common.System;

    /// <summary>
    /// Runs queued tasks one at a time, in the order queued, on a single background thread.
    /// Once configured with the adapter, that thread works in the adapter's task context.
    /// Tasks are never inlined.
    /// </summary>
    public class BackgroundTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// One instance, created on first access; creation is thread-safe.
        /// </summary>
        private static readonly Lazy<BackgroundTaskScheduler> instance =
            new Lazy<BackgroundTaskScheduler>(() => new BackgroundTaskScheduler(), LazyThreadSafetyMode.ExecutionAndPublication);

        private Task backgroundTask;

        private List<Task> enqueuedTasks = new List<Task>();

        private ManualResetEventSlim taskWaiterResetEvent = new ManualResetEventSlim();

        /// <summary>
        /// The adapter's system, set by <see cref="Configure"/>.
        /// </summary>
        private volatile ISystem system;

        /// <summary>
        /// The system whose task context the background thread has set.
        /// </summary>
        private ISystem contextSystem;

        /// <summary>
        /// Prevents a default instance of the <see cref="BackgroundTaskScheduler"/> class from
        /// being created.
        /// </summary>
        private BackgroundTaskScheduler()
        {
            this.backgroundTask = Task.Factory.StartNew(
                this.StartBackgroundTask,
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Gets the background scheduler.
        /// </summary>
        public static BackgroundTaskScheduler Background
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Gives the scheduler the adapter whose task context the background thread uses.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        internal void Configure(IAdapter adapter)
        {
            this.system = adapter.System;
            this.taskWaiterResetEvent.Set();
        }

        /// <inheritdoc />
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (this.enqueuedTasks)
            {
                return this.enqueuedTasks.ToArray();
            }
        }

        /// <inheritdoc />
        protected override void QueueTask(Task task)
        {
            lock (this.enqueuedTasks)
            {
                this.enqueuedTasks.Add(task);
            }

            this.taskWaiterResetEvent.Set();
        }

        /// <inheritdoc />
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Always false, so tasks never run on the caller's thread and queue order is kept.
            return false;
        }

        /// <summary>
        /// The background loop.
        /// </summary>
        private void StartBackgroundTask()
        {
            while (true)
            {
                // Reset comes before the queue check. A Set from QueueTask after this point wakes
                // the Wait, so a task added just before waiting is not missed.
                this.taskWaiterResetEvent.Reset();

                ISystem currentSystem = this.system;
                if (currentSystem != null && currentSystem != this.contextSystem)
                {
                    // The task context belongs to the thread, so it is set here, once.
                    currentSystem.SetTaskContext();
                    this.contextSystem = currentSystem;
                }

                Task task = null;
                lock (this.enqueuedTasks)
                {
                    if (this.enqueuedTasks.Count > 0)
                    {
                        task = this.enqueuedTasks[0];
                        this.enqueuedTasks.RemoveAt(0);
                    }
                }

                if (task != null)
                {
                    currentSystem?.BeginTask();

                    // Task exceptions are recorded on the task itself, so the loop keeps running.
                    this.TryExecuteTask(task);

                    currentSystem?.EndTask();
                    continue;
                }

                this.taskWaiterResetEvent.Wait();
            }
        }
    }
}
