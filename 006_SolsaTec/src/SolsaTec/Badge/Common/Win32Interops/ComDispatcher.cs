/*
 * Runs delegates on one dedicated background STA thread that hosts a WPF Dispatcher and has the
 * COM message filter registered. Run starts that thread and blocks until the thread has published
 * its dispatcher and native id, or has died. InvokeAction and InvokeFunc then pass work to it
 * synchronously and rethrow any exception on the caller's thread. Shutdown unregisters the filter
 * on that thread, stops the dispatcher and clears the state, so a later Run can start a new
 * thread.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using App.Wiring;
using SolsaTec.Badge.Common.Win32Interops;

namespace SolsaTec.Badge.Common.Win32Interops
{
    public sealed class ComDispatcher : IDisposable
    {
        private volatile Dispatcher dispatcher;

        /// <summary>
        /// Nonzero only while the thread is running; it serves as the started flag that every
        /// public call checks.
        /// </summary>
        private volatile uint threadComId;

        /// <summary>
        /// Serialises Run and Shutdown; invokes take no lock and rely on the volatile fields
        /// instead.
        /// </summary>
        private readonly object syncLock = new object();

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ComDispatcher));

        public void InvokeAction (Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException (nameof (action));
            }

            InvokeCore (action);
        }

        public T InvokeFunc<T> (Func<T> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException (nameof (function));
            }

            T result = default (T);
            // The wrapper stores the value in a captured local, and because the invoke is
            // synchronous, result is set before it is returned.
            InvokeCore (new Action (delegate
            {
                result = function ();
            }));
            return result;
        }

        private void InvokeCore (Action action)
        {
            
            if (threadComId == 0)
            {
                throw new InvalidOperationException ("Must be initialized Dispatcher before invoke action!");
            }

            ExceptionDispatchInfo e = null;
            // Invoke blocks until the delegate has run on the dispatcher thread; any exception is
            // captured there rather than escaping into the dispatcher loop.
            dispatcher?.Invoke(DispatcherPriority.Normal, new Action (delegate
            {
                try
                {
                    action ();
                }
                catch (Exception capture)
                {
                    e = ExceptionDispatchInfo.Capture (capture);
                }
            }));

            // Rethrows on the caller's thread and keeps the original stack trace.
            e?.Throw ();
        }

        public void Run()
        {
            lock (syncLock)
            {
                if (threadComId != 0)
                {
                    return;
                }

                ExceptionDispatchInfo e = null;
                // The SpinUntil below returns once the thread sets threadComId or has exited.
                var thread = new Thread (delegate ()
                {
                    try
                    {
                        ComMessageFilter.EnterSta ();
                    }
                    catch (Exception capture)
                    {
                        e = ExceptionDispatchInfo.Capture (capture);
                        // Returning here leaves threadComId at zero; the spin wait in Run ends when
                        // the thread exits and the error is rethrown there.
                        return;
                    }

                    // The dispatcher is published before the id, so a caller that sees a nonzero
                    // id also finds the dispatcher set.
                    dispatcher = Dispatcher.CurrentDispatcher;
                    threadComId = NativeMethods.GetCurrentThreadId ();
                    try
                    {
                        Dispatcher.Run ();
                    }
                    catch (Exception capture2)
                    {
                        Logger.Warn("Quit Dispatcher with error", capture2);
                        e = ExceptionDispatchInfo.Capture (capture2);
                    }
                })
                {
                    IsBackground = true,
                    Name = "Dispatcher for Win32 interops"
                };

                thread.SetApartmentState (ApartmentState.STA);
                thread.Start ();
                SpinWait.SpinUntil (() => threadComId != 0 || !thread.IsAlive);

                if (e != null)
                {
                    threadComId = 0;
                    e.Throw ();
                }
            }
        }

        public void Shutdown()
        {
            lock (syncLock)
            {
                if (threadComId == 0)
                {
                    return;
                }

                // CoRegisterMessageFilter applies to the calling thread, so the filter is
                // unregistered on the dispatcher thread. This has to happen before InvokeShutdown,
                // because InvokeAction needs a running dispatcher.
                InvokeAction (ComMessageFilter.ReleaseFilter);
                dispatcher?.InvokeShutdown ();
                dispatcher = null;
                threadComId = 0;
            }
        }

        public void Dispose()
        {
            Shutdown ();
        }
    }
}
