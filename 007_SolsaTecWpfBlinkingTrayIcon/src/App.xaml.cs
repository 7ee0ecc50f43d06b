/*
 * Starts a windowless tray application. It installs global exception handlers, exits if another
 * instance already holds the keep-alive event, and otherwise parses the arguments and lets Prism
 * build the container. Once initialized, the resolved notification manager decides whether to show
 * a tray icon. Meanwhile a background loop ties the app's lifetime to a parent process and shuts
 * the app down when that process ends.
 */
using log4net;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SolsaTec.Wpf.BlinkingTrayIcon {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(App));

        public const string ProcessKeepAliveEventPath = @"Global\RenleniaBlinkingTrayIconKeepAliveEvent";

        protected override void OnStartup(StartupEventArgs e) {
            GlobalExceptionHandlers.Initialize();
            // This check runs before logging and argument parsing, so a duplicate instance exits
            // without touching them.
            if (Infrastructure.ProcessController.IsDuplicateInstance(ProcessKeepAliveEventPath)) {
                Shutdown();
                return;
            }
            if (Logger.IsDebugEnabled) Logger.Debug(@"OnStartup()");
            KeepParentAliveAsync();
            StartupArgs.Initialize(e.Args);
            base.OnStartup(e);
        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry) {
            // These are singletons, so OnExit resolves the same manager whose tray icon was
            // created.
            containerRegistry.RegisterSingleton<Models.IServerApi, Models.ServerApi>();
            containerRegistry.RegisterSingleton<INotificationManager, NotificationManager>();
        }

        private async Task KeepParentAliveAsync() {
            while (true) {
                try {
                    // If several processes match, SingleOrDefault throws and the check retries
                    // every second. If none match, the loop ends and the app shuts down at once.
                    var parentProcess = Process.GetProcessesByName("nutsync").SingleOrDefault();
                    if (parentProcess != null) await parentProcess;
                    break;
                }
                catch (Exception e) {
                    Logger.Warn("An exception occurs on checking nustsync.exe's existence.", e);
                    await Task.Delay(1000);
                }
            }
            Shutdown();
        }

        protected override Window CreateShell() {
            // NuixApp不会尝试创建主窗口
            return null;
        }
        protected override void OnInitialized() {
            WpfExtensions.Xaml.I18nManager.Instance.Add(Strings.SharedResources.ResourceManager);
            Container.Resolve<INotificationManager>().Run();
        }
        protected override void OnExit(ExitEventArgs e) {
            if (Container != null) {
                Prism.Unity.UnityContainerHelper.TryResolve<INotificationManager>(Container.GetContainer())
                    ?.TrayIcon?.Dispose();
            }
            if (Logger.IsDebugEnabled) Logger.Debug(@"OnExit()");
            base.OnExit(e);
        }
    }
}
