using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using App.Screenshots;
using log4net;
using SolsaTec.Wpf.Infrastructure;
using Renlenia.WindowsHook.Helpers;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using Renlenia.Common;
using Prism.Regions;
using WpfExtensions.Xaml;

namespace Renlenia.WindowsHook
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private const string WindowsHookProcessKeepAliveEventPath =
            @"Global\RenleniaWindowsHookKeepAlivedEvent";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(App));

        protected override void OnStartup(StartupEventArgs e)
        {
            // Handlers are attached first so that failures during the rest of startup are also
            // logged.
            Current.DispatcherUnhandledException += OnUiUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnNonUiUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            Logger.Info(@"started {pid: 1594.246.1(0)}");

            // This check runs before base.OnStartup, which leads to OnInitialized, so a second
            // copy shuts down before it can set the dialog hook.
            if (ProcessController.IsDuplicateInstance("RenleniaWindowsHookProcessEvent"))
            {
                Logger.Warn($@"------Second Instance Launched.Shutdown------");
                Shutdown();
                return;
            }

            // 国际化
            I18nManager.Instance.Add(ResourceStrings.ResourceManager);
            I18nManager.Instance.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            base.OnStartup(e);
        }

        protected override void OnInitialized()
        {
            WpsFileDialogHook.SetHook();
            RunEventBasedOnExternalEvent();
        }

        protected override Window CreateShell()
        {
            // No window is created; the process lives on the hook and the keep-alive loop.
            return null;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.GetContainer().RegisterType<IRegionManager, RegionManager>(new HierarchicalLifetimeManager());
        }

        private void RunEventBasedOnExternalEvent()
        {
            // 如果主程序死掉，便也退出本进程
            Task.Run(async () =>
            {
                // The loop repeats every 5 seconds while the keep-alive event is reported as held,
                // and falls through once it is not.
                while (ProcessController.IsDuplicateInstance(WindowsHookProcessKeepAliveEventPath))
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(5000));
                }

                Logger.Info(@"Aplication does not running. Shutdonw WindowsHookProcess.");
                // Exits straight from the pool thread, since Shutdown would have to run on the UI
                // thread.
                Environment.Exit(0);
            });
        }

        private void OnNonUiUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            OnMessagePromptUnhandledException((Exception)e.ExceptionObject);
        }

        private void OnUiUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            OnMessagePromptUnhandledException(e.Exception);
        }

        private static void OnUnobservedTaskException(object sender,
            UnobservedTaskExceptionEventArgs e)
        {
            OnMessagePromptUnhandledException(e.Exception);
        }

        private static void OnMessagePromptUnhandledException(Exception e)
        {
            try
            {
                Logger.Error($@"An unhndled exception: ", e);
            }
            finally
            {
                // Exit sits in finally so the process ends even if logging throws. Unobserved task
                // errors end the process too.
                Environment.Exit(-1);
            }
        }
    }
}
