/*
 * Adds a timeout wrapper that awaits a task against a delay and throws TimeoutException if the
 * delay finishes first.
 */
namespace SytaRia.Utilities
{
    public static class Tasks
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                Task delayTask = Task.Delay(timeout, cts.Token);
                Task resultTask = await Task.WhenAny(task, delayTask);
                if (resultTask == task)
                {
                    // Cancelling stops the pending delay; a task that times out keeps running.
                    cts.Cancel();
                    return await task;
                }
                throw new System.TimeoutException("The operation has timed out.");
            }
        }
    }
}
