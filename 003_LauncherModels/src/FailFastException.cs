/*
 * Adds an extension that leaves the task running but attaches a faulted-only continuation, which
 * logs the exception and ends the process at once with Environment.FailFast; the original task is
 * returned for chaining.
 */
using System;
using System.Threading.Tasks;

namespace Launcher.Models
{
    public static class FailFastException
    {
        /// <summary>Ensures error is caught when Task.Run fails</summary>

        public static Task FailFastOnException(this Task task)
        {
            task.ContinueWith(c =>
            {
                Utils.Log($"Task threw an exception: {c.Exception}\n{c.Exception.StackTrace}", false);
                Environment.FailFast("Task faulted", c.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
    }
}
