/*
 * Races a task against a delay and calls one of two callbacks, depending on which finishes first.
 * On timeout the task keeps running and is not observed.
 */
using System;
using System.Threading.Tasks;

namespace WaveTestCore.Extensions
{
    public static class TaskExtensions
    {
        public static async Task AwaitWithTimeout(this Task task, TimeSpan timeout, Action onSuccess, Action onTimeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
            {
                // Awaiting the finished task rethrows its exception, so onSuccess runs only after
                // a successful completion.
                await task;
                onSuccess();
            }
            else
            {
                onTimeout();
            }
        }
    }
}
