/*
 * Gives callers exclusive access without blocking a thread: AcquireAsync completes at once when
 * the lock is free, and otherwise returns a task that waits in a FIFO queue. Each Release must
 * follow one acquire and hands ownership to the oldest waiter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Synchronize an object that accepts requests when it is idle.
/// </summary>
namespace App.Wiring
{
    internal class AsyncLock
    {
        private bool _isInUse = false;
        private readonly Queue<TaskCompletionSource<bool>> _queue = new Queue<TaskCompletionSource<bool>>();

        public AsyncLock()
        {
        }

        public Task AcquireAsync()
        {
            lock (this)
            {
                if (!_isInUse)
                {
                    _isInUse = true;
                    return Task.CompletedTask;
                }

                // Continuations run asynchronously so that a waiter resumed by SetResult does not
                // run inline inside Release's lock.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _queue.Enqueue(tcs);
                return tcs.Task;
            }
        }

        public void Release()
        {
            lock (this)
            {
                if (_queue.Count > 0)
                {
                    // Ownership passes straight to the waiter and _isInUse stays true, so a new
                    // caller cannot slip in ahead of the queue.
                    _queue.Dequeue().SetResult(true);
                }
                else
                {
                    _isInUse = false;
                }
            }
        }
    }
}
