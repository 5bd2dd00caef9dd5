/*
 * Provides one process-wide TaskScheduler that runs queued tasks one at a time, in the order they
 * were queued, on a single long-running worker. QueueTask appends to a locked list and sets an
 * event. The worker loop takes tasks from the front of the list and blocks on the event when the
 * list is empty. Inline execution is refused, so every task scheduled here runs on that worker.
 */
namespace WaveEditor.WaveIntegration
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public class BackgroundTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// ExecutionAndPublication builds the scheduler, and so starts its worker, exactly once
        /// even when several threads read Background together.
        /// </summary>
        private static readonly Lazy<BackgroundTaskScheduler> instance =
            new Lazy<BackgroundTaskScheduler>(() => new BackgroundTaskScheduler(), LazyThreadSafetyMode.ExecutionAndPublication);

        private Task backgroundTask;

        private List<Task> enqueuedTasks = new List<Task>();

        private ManualResetEventSlim taskWaiterResetEvent = new ManualResetEventSlim();

        public static TaskScheduler Background
        {
            get
            {
                return instance.Value;
            }
        }

        private BackgroundTaskScheduler()
        {
            // LongRunning asks the default scheduler for a dedicated thread, because this loop
            // never returns and would otherwise hold a pool thread forever.
            this.backgroundTask = Task.Factory.StartNew(
                this.StartBackgroundTask,
                CancellationToken.None,
                TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default);
        }

        private void StartBackgroundTask()
        {
            while (true)
            {
                // The event is reset before the list is checked, so a Set from QueueTask that
                // lands after this point still wakes the Wait below.
                this.taskWaiterResetEvent.Reset();

                if (this.enqueuedTasks.Count > 0)
                {
                    Task task;
                    lock (this.enqueuedTasks)
                    {
                        task = this.enqueuedTasks[0];
                        this.enqueuedTasks.RemoveAt(0);
                    }

                    this.TryExecuteTask(task);
                    continue;
                }

                this.taskWaiterResetEvent.Wait();
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;
            try
            {
                // TryEnter keeps the snapshot from blocking; if another thread holds the lock,
                // NotSupportedException is thrown instead of a list.
                Monitor.TryEnter(this.enqueuedTasks, ref lockTaken);
                if (lockTaken)
                {
                    return this.enqueuedTasks.ToArray();
                }

                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.enqueuedTasks);
                }
            }
        }

        protected override void QueueTask(Task task)
        {
            lock (this.enqueuedTasks)
            {
                this.enqueuedTasks.Add(task);
            }

            this.taskWaiterResetEvent.Set();
        }

        /// <summary>
        /// Returning false keeps tasks off the calling thread, so work queued here only ever runs
        /// on the worker, in queue order.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }
    }
}
