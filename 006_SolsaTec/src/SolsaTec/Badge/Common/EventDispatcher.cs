using System;
using System.Threading.Tasks;

namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// Helpers for the plugins' event handlers.
    /// </summary>
    public static class EventDispatcher
    {
        /// <summary>The task's result, or default when it has not finished within timeout.</summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            var finished = await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false);
            return finished == task ? await task.ConfigureAwait(false) : default;
        }
    }
}
