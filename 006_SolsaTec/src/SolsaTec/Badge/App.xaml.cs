/*
 * Starts the badge client as a Prism WPF application that opens no main window and allows only one
 * running copy. OnStartup first hooks the three global exception sources, then uses a named
 * system-wide event to detect another running copy, and shuts down before any Prism setup if one
 * exists. Otherwise it wires localization to follow culture changes and calls base.OnStartup,
 * which drives Prism's RegisterTypes, CreateShell and OnInitialized. OnExit releases the event
 * handle kept in a static field and disposes the badge manager.
 */
using log4net;
using Prism.Unity;
using Prism.Ioc;
using System;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using SolsaTec.Badge.Properties;
using System.Windows.Threading;
using Unity;
using Unity.Lifetime;
using WpfExtensions.Xaml;

namespace SolsaTec.Badge {
    public partial class App : PrismApplication {
        /// <summary>
        /// 全局唯一的事件, 用于保证不会启动两个相同的状态栏应用程序客户端
        /// </summary>
        private const string ProcessKeepAliveEventPath = "Global\\RenleniaBadgeClientKeepAlivedEvent";
        /// <summary>
        /// 全局唯一的事件, 用于保证不会启动两个相同的状态栏应用程序客户端
        /// </summary>
        private static volatile EventWaitHandle _keepAliveEvent;

        /// <summary>
        /// The log name comes from System.Windows.Application, not from App.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Application));

        protected override void OnStartup(StartupEventArgs e) {
            Current.DispatcherUnhandledException += this.OnUiUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.OnNonUiUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            Logger.Info("启动 Renlenia Badge");

            // The "Global\\" prefix makes the event name visible across all sessions, so a copy
            // started in another session is also detected.
            if(this.CheckIfAlreadyRunning("Global\\RenleniaBadgeClientKeepAlivedEvent")) {
                // Returning skips localization and base.OnStartup, so the Prism container and
                // BadgeManager are never set up, although OnExit still runs.
                this.Shutdown();
                return;
            }

            I18nManager.Instance.Add(SolsaTec.Badge.Properties.Resource.ResourceManager);
            I18nManager.Instance.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            I18nManager.Instance.CurrentUICultureChanged += (_, currentUICultureChangedEventArgs) => {
                Logger.Info($"收到系统区域设置更改通知, 正在切换到 '{currentUICultureChangedEventArgs.NewUICulture}'");
                // Dispatcher.Invoke makes the assignment run on the UI thread, so the UI thread's
                // cultures change rather than those of the thread raising the event.
                Current.Dispatcher.Invoke(() => {
                    Thread.CurrentThread.CurrentUICulture = currentUICultureChangedEventArgs.NewUICulture;
                    Thread.CurrentThread.CurrentCulture = currentUICultureChangedEventArgs.NewUICulture;
                });
            };

            base.OnStartup(e);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry) {
            // HierarchicalLifetimeManager gives one RegionManager per container, with a separate
            // instance in each child container.
            containerRegistry.GetContainer().RegisterType<Prism.Regions.IRegionManager, Prism.Regions.RegionManager>(new HierarchicalLifetimeManager());
        }

        protected override void OnInitialized() {
            BadgeManager.Instance.Initialize();
        }

        protected override Window CreateShell() {
            // Returning null leaves the application without a main window.
            return null;
        }

        protected override void OnExit(ExitEventArgs e) {
            _keepAliveEvent?.Close();
            BadgeManager.Instance?.Dispose();
            Logger.Info("关闭 Renlenia Badge");
            base.OnExit(e);
        }

        /// <summary>
        /// Logs the NonUI thread unhandled exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UnhandledExceptionEventArgs" /> instance containing the event data.</param>
        private void OnNonUiUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            HandleException((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Logs the UI thread unhandled exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DispatcherUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void OnUiUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            HandleException(e.Exception);
        }

        /// <summary>
        /// Logs the task unhandled exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Threading.Tasks.UnobservedTaskExceptionEventArgs" /> instance containing the event data.</param>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            HandleException(e.Exception);
        }

        /// <summary>
        /// Exit sits in finally so the process ends with code -1 even if logging throws; every
        /// unhandled exception, including an unobserved task one, therefore terminates the client.
        /// </summary>
        private static void HandleException(Exception ex) {
            try {
                Logger.Error("发生了触发事件但未受到处理的异常", ex);
            }
            finally {
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Returns true when startup should stop. The first copy creates the event (holdsTheEvent
        /// true) and keeps the handle for its lifetime; a second copy opens the existing event,
        /// gets false and reports true.
        /// </summary>
        private bool CheckIfAlreadyRunning(string eventPath) {
            bool holdsTheEvent;
            try {
                _keepAliveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventPath, out holdsTheEvent);
            }
            catch (UnauthorizedAccessException) { return true; }
            catch (Exception ex) {
                Logger.Fatal("检查进程是否启动时, 异常发生", ex);
                // Any other failure lets startup continue rather than block the client.
                return false;
            }
            if(!holdsTheEvent) {
                Logger.Warn("不允许启动多个状态栏客户端进程");
                // Closes only this process's handle; the first copy's handle keeps the event
                // alive.
                _keepAliveEvent.Close();
                return true;
            }
            return false;
        }
    }
}
