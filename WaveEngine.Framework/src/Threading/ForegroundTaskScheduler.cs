namespace WaveEngine.Framework.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Runs queued tasks on the engine's update thread: the tasks wait until the task scheduler
    /// service executes them in its update, in the order queued. A task is run inline only when
    /// waited on from the update thread itself.
    /// </summary>
    public class ForegroundTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// One instance, created on first access; creation is thread-safe.
        /// </summary>
        private static readonly Lazy<ForegroundTaskScheduler> instance =
            new Lazy<ForegroundTaskScheduler>(() => new ForegroundTaskScheduler(), LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// The tasks waiting for the next update.
        /// </summary>
        private List<Task> enqueuedTasks = new List<Task>();

        /// <summary>
        /// The service that executes the tasks and knows the update thread.
        /// </summary>
        private InternalTaskSchedulerService taskSchedulerService;

        /// <summary>
        /// Prevents a default instance of the <see cref="ForegroundTaskScheduler"/> class from
        /// being created.
        /// </summary>
        private ForegroundTaskScheduler()
        {
        }

        /// <summary>
        /// Gets the foreground scheduler.
        /// </summary>
        public static ForegroundTaskScheduler Foreground
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the calling thread is the update thread.
        /// </summary>
        private bool IsForegroundThread
        {
            get
            {
                return this.taskSchedulerService != null
                    && this.taskSchedulerService.ForegroundThreadId == Environment.CurrentManagedThreadId;
            }
        }

        /// <summary>
        /// Hands the scheduler to the service that executes its tasks on each update.
        /// </summary>
        /// <param name="taskSchedulerService">The task scheduler service.</param>
        internal void Configure(InternalTaskSchedulerService taskSchedulerService)
        {
            this.taskSchedulerService = taskSchedulerService;
            taskSchedulerService.ForegroundTaskScheduler = this;
        }

        /// <summary>
        /// Executes the tasks queued so far. Tasks queued while these run wait for the next call.
        /// </summary>
        internal void ExecuteTasks()
        {
            Task[] tasks;
            lock (this.enqueuedTasks)
            {
                if (this.enqueuedTasks.Count == 0)
                {
                    return;
                }

                tasks = this.enqueuedTasks.ToArray();
                this.enqueuedTasks.Clear();
            }

            // Task exceptions are recorded on the task itself. A task already run inline is
            // skipped by TryExecuteTask.
            foreach (Task task in tasks)
            {
                this.TryExecuteTask(task);
            }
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
        }

        /// <inheritdoc />
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only the update thread may run a task at once; any other thread waits for the
            // update.
            return this.IsForegroundThread && this.TryExecuteTask(task);
        }
    }
}
