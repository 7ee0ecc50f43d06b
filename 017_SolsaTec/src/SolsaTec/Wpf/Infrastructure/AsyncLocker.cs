/*
 * Runs actions or async tasks one at a time behind a single flag. A call that finds the lock free
 * takes it, runs its work and releases it. A call that finds the lock held is either queued as a
 * callback or dropped. Each release starts only the first queued callback, which unsubscribes and
 * retries, so queued work drains one item per unlock.
 */
using System;
using System.Threading.Tasks;

namespace SolsaTec.Wpf.Infrastructure {
    public class AsyncLocker {
        private Action _onUnlock;
        private bool _isLocked;

        public AsyncLocker() {

        }

        /// <summary>
        /// Add and remove use a compare-exchange retry loop, so concurrent subscriptions do not
        /// lose each other's delegates.
        /// </summary>
        private event Action PostponedExecutions {
            add {
                var onUnlocked = _onUnlock;
                Action assumed;
                do {
                    assumed = onUnlocked;
                    var combined = (Action)Delegate.Combine(assumed, value);
                    onUnlocked = System.Threading.Interlocked.CompareExchange(ref _onUnlock, combined, assumed);
                } while ((object)onUnlocked != assumed);
            }
            remove {
                var onUnlocked = _onUnlock;
                Action assumed;
                do {
                    assumed = onUnlocked;
                    var remaining = (Action)Delegate.Remove(assumed, value);
                    onUnlocked = System.Threading.Interlocked.CompareExchange(ref _onUnlock, remaining, assumed);
                } while ((object)onUnlocked != assumed);
            }
        }

        public bool IsLocked {
            get { return _isLocked; }
            set {
                if (_isLocked == value) { return; }
                _isLocked = value;

                if (!value) {
                    // Only the first queued callback runs. It re-locks, and its own unlock then
                    // runs the next one.
                    (_onUnlock?.GetInvocationList()[0] as Action)?.Invoke();
                }
            }
        }

        /// <summary>
        /// With executeAfterUnlocked false, a call made while the lock is held is discarded; the
        /// finally block releases the lock even when the action throws.
        /// </summary>
        public void Await(Action action, bool executeAfterUnlocked = true) {
            if (IsLocked) {
                if (executeAfterUnlocked) {
                    PostponedExecutions += AwaitCallback;
                }
            } else {
                try {
                    IsLocked = true;
                    action?.Invoke();
                } finally {
                    IsLocked = false;
                }
            }

            void AwaitCallback() {
                PostponedExecutions -= AwaitCallback;
                Await(action, executeAfterUnlocked);
            }
        }

        /// <summary>
        /// The method returns to its caller at the first incomplete await, but the lock stays held
        /// until the awaited task completes, so calls made in between are queued or dropped.
        /// </summary>
        public async void Await(Func<Task> task, bool executeAfterUnlocked = true) {
            if (task == null) {
                throw new ArgumentNullException("task");
            }

            if (IsLocked) {
                if (executeAfterUnlocked) {
                    PostponedExecutions += AwaitCallback;
                }
            } else {
                try {
                    IsLocked = true;
                    await task();
                } finally {
                    IsLocked = false;
                }
            }

            // The callback unsubscribes before retrying, and Delegate.Combine appends, so a retry
            // that finds the lock taken again goes to the end of the queue.
            void AwaitCallback() {
                PostponedExecutions -= AwaitCallback;
                Await(task, executeAfterUnlocked);
            }
        }
    }
}
