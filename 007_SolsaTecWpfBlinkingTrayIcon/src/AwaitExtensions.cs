using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SolsaTec.Wpf.BlinkingTrayIcon
{
    /// <summary>
    /// Lets the program await a TimeSpan (a delay) and a Process (its exit).
    /// </summary>
    public static class AwaitExtensions
    {
        public static TaskAwaiter GetAwaiter(this TimeSpan delay)
        {
            return Task.Delay(delay).GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this Process process)
        {
            var exited = new TaskCompletionSource<bool>();
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => exited.TrySetResult(true);
            // The process may have ended before the handler was attached.
            if (process.HasExited) exited.TrySetResult(true);
            return ((Task)exited.Task).GetAwaiter();
        }
    }
}
