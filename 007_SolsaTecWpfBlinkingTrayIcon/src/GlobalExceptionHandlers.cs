/*
 * Routes uncaught exceptions from the WPF dispatcher, the app domain and unobserved tasks into one
 * handler, which logs the error and ends the process with exit code -1.
 */
using log4net;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SolsaTec.Wpf.BlinkingTrayIcon {
    public class GlobalExceptionHandlers {
        /* Logger */
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GlobalExceptionHandlers));

        /* Public */

        public static void Initialize() {
            // Needs Application.Current, so it must run after the application object exists, as
            // OnStartup does.
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // Catches faults of tasks nobody awaits, such as the fire-and-forget startup tasks,
            // once the faulted task is collected.
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        /* Private */

        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            HandleUncaughtException(e.Exception);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            HandleUncaughtException((Exception)e.ExceptionObject);
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            HandleUncaughtException(e.Exception);
        }

        private static void HandleUncaughtException(Exception e) {
            try {
                HandleLogUncaughtException(e);
            }
            finally {
                // Placed in finally so the process still exits even if logging throws.
                Environment.Exit(-1);
            }
        }

        private static void HandleLogUncaughtException(Exception e) {
            Logger.Error("Uncaught Exception: ", e);
        }
    }
}
