/*
 * Runs one shared manager for the badge overlay. It builds the plugin controller and badge window
 * on the UI thread, hosts a gRPC named-pipe server, and polls the pipe client's Monitor call every
 * five seconds. Start and stop signals set or clear a connected flag, the current user and the
 * network client. Lock, unlock and file-update messages are applied to the BadgeState that the
 * plugin controller returns for a path. Callbacks queued through UsingInstance run once inside
 * Initialize, and Dispose cancels monitoring and releases the server, plugins and client.
 */
using System;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GrpcDotNetNamedPipes;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.NamedPipe;
using SolsaTec.Badge.Network;
using SolsaTec.Badge.Plugins;
using SolsaTec.Badge.ViewModels;
using SolsaTec.Badge.Views;
using Prism.Mvvm;
using WpfExtensions.Xaml;

namespace SolsaTec.Badge
{
    public sealed class BadgeManager : BindableBase, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(BadgeManager));
        /// <summary>
        /// Static, so every instance shares it. The source is never replaced, so once Dispose
        /// cancels it the monitor loop ends for the life of the process.
        /// </summary>
        private static readonly CancellationTokenSource _monitorCts = new CancellationTokenSource();
        private static readonly TimeSpan _monitorInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Lazy creates one instance on first access to Instance. The constructor stays public, but
        /// any other instance shares the static pipe server, flags and token source.
        /// </summary>
        private static readonly Lazy<BadgeManager> _INSTANCE = new Lazy<BadgeManager>(() => new BadgeManager());
       
        /// <summary>
        /// Static, so the once-only guard in Initialize covers every instance, not just the
        /// singleton.
        /// </summary>
        private static bool _isBadgeManagerInitialized;
        /// <summary>
        /// Volatile so that a change made on one thread, such as the monitor loop calling
        /// StopRenleniaBadge, is seen by readers on other threads.
        /// </summary>
        private volatile bool _isBadgeConnected;
        private static NamedPipeServer _pipeServer;
        /// <summary>
        /// Collects callbacks from UsingInstance made before initialization. Initialize invokes
        /// them once and then drops them.
        /// </summary>
        private event Action<BadgeManager> OnInit;
        
        private BadgeShowMode _showMode;
        private bool _isWelcomeShowed;
        private PluginController _pluginController;
        private BadgeWindow _badgeWindow;
        private BadgeWindowViewModel _badgeWindowViewModel;
        private BadgeNetworkClient _badgeNetworkClient;
        private BadgeMember _currentUser;
        private bool _onLineEditEnabled;
        public BadgeManager()
        {
        }

        public PluginController PluginController
        {
            get => _pluginController;
            private set => _pluginController = value;
        }

        public BadgeWindow BadgeWindow
        {
            get => _badgeWindow;
            private set => _badgeWindow = value;
        }

        public BadgeWindowViewModel BadgeWindowViewModel
        {
            get => _badgeWindowViewModel;
            private set => _badgeWindowViewModel = value;
        }

        public BadgeNetworkClient BadgeNetworkClient
        {
            get => _badgeNetworkClient;
            private set => _badgeNetworkClient = value;
        }

        public BadgeMember CurrentUser
        {
            get => _currentUser;
            private set => _currentUser = value;
        }

        /// <summary>
        /// Reports the connected flag set by StartRenleniaBadge and cleared by StopRenleniaBadge,
        /// not whether Initialize has run.
        /// </summary>
        public bool IsSolsaTecInitialized => _isBadgeConnected;

        public static BadgeManager Instance
        {
            get => _INSTANCE.Value;
        }

        public BadgeShowMode ShowMode => _showMode;

        public bool IsWelcomeViewShown => _isWelcomeShowed;


        public bool OnLineEditEnabled
        {
            get => _onLineEditEnabled;
            set => _onLineEditEnabled = value;
        }

        /// <summary>
        /// 初始化角标相关数据和配置，只会执行一次
        /// </summary>
        public void Initialize()
        {
            if (_isBadgeManagerInitialized)
            {
                return;
            }

            _log.Info("初始化本地缓存......[BadgeManager.Initialize]");

            // Invoke blocks until InitLocalMemory has finished on the UI thread, so
            // PluginController and the view model exist before the queued callbacks run and before
            // the pipe server starts.
            Application.Current.Dispatcher.Invoke(InitLocalMemory);

            // Queued callbacks always receive the singleton, even when Initialize was called on
            // another instance.
            OnInit?.Invoke(Instance);
            StartNamedPipe();
            OnInit = null;
            _isBadgeManagerInitialized = true;
            _log.Info("初始化本地缓存...... DONE![BadgeManager.Initialize]");
        }

        /// <summary>
        /// LangId must be a culture name that CultureInfo accepts; otherwise the constructor throws
        /// before the theme or mode changes. The integer ShowMode is cast straight to
        /// BadgeShowMode. The UI refresh is skipped while the view model is still null.
        /// </summary>
        public void UpdateBadgeWindow(GrpcBadgeSettings badgeSettings)
        {
            I18nManager.Instance.CurrentUICulture = new CultureInfo(badgeSettings.LangId);
            Helpers.ThemeHelper.SwitchTheme(badgeSettings.ThemeId);
            _showMode = (BadgeShowMode) badgeSettings.ShowMode;
            _isWelcomeShowed = badgeSettings.IsWelcomeShowed;
            BadgeWindowViewModel?.RefreshUISafely();
        }

        /// <summary>
        /// 更新角标设置
        /// </summary>
        /// <param name="showMode"></param>
        /// <param name="isWelcomeShowed"></param>
        public void SaveBadgeSettings(int showMode,bool isWelcomeShowed)
        {
            _showMode = (BadgeShowMode) showMode;
            _isWelcomeShowed = isWelcomeShowed;
            GrpcBadgeSettings settings = new GrpcBadgeSettings
                {ShowMode = showMode, IsWelcomeShowed = isWelcomeShowed};
            GrpcBadgeNamedPipeClient.Instance.SaveBadgeSettings(settings);
            BadgeWindowViewModel?.RefreshUISafely();
        }

        private void StartNamedPipe()
        {
            if (_pipeServer is null)
            {
                // The only access rule added gives the current Windows account full control of the
                // pipe.
                var pipeSecurity = new PipeSecurity();

                var user = WindowsIdentity.GetCurrent().User;
                var owner = new PipeAccessRule(user, PipeAccessRights.FullControl, AccessControlType.Allow);
                pipeSecurity.AddAccessRule(owner);

                var options = new NamedPipeServerOptions {PipeSecurity = pipeSecurity};
                _pipeServer = new NamedPipeServer(GrpcBadgeNamedPipeService.GrpcNamedPipeName, options);
                RenleniaBadge.BindService(_pipeServer.ServiceBinder, new GrpcBadgeNamedPipeService());
                _pipeServer.Start();
                _log.Info("初始化 NamedPipe 服务。");
            }

            // The task is discarded on purpose, so the loop runs in the background; its per-pass
            // exceptions are caught inside it.
            var _ = MonitorSolsaTecStatus();
        }

        private async Task MonitorSolsaTecStatus()
        {
            while (!_monitorCts.IsCancellationRequested)
            {
                try
                {
                    await GrpcBadgeNamedPipeClient.Instance.Monitor(_monitorCts.Token);
                }
                catch (Exception e)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("监测健康状态，发现 Renlenia 可能已离线。" + e.Message);
                    }

                    // StopRenleniaBadge does nothing if the badge is already stopped. A monitor
                    // that keeps failing therefore logs once per pass but tears down only once.
                    StopRenleniaBadge();
                }

                // A normal return from Monitor also waits here and then calls Monitor again.
                // Task.Delay gets no token, so after cancellation the loop can take up to five
                // more seconds to end.
                await Task.Delay(_monitorInterval);
            }
        }
        
        /// <summary>
        /// This is async void, so an exception from Initialize or from plugin loading cannot be
        /// observed by the caller; it is logged here instead of escaping to the thread pool. The
        /// connected flag is set before any awaits, so a stop signal that arrives in the meantime
        /// can dispose a network client that is still initializing.
        /// </summary>
        public async void StartRenleniaBadge(GrpcUser userInfo)
        {
            _log.Info("收到启动角标服务的信号，用户信息为" + userInfo.UserName);

            _isBadgeConnected = true;
            CurrentUser = new BadgeMember(userInfo.UserName, userInfo.NickName, userInfo.MachineName);
            OnLineEditEnabled = userInfo.OnlineEdit;
            try
            {
                BadgeNetworkClient = new BadgeNetworkClient();
                await BadgeNetworkClient.Initialize();

                // Plugin loading is skipped when PluginController is null, which is the case until
                // InitLocalMemory has run.
                if (PluginController != null)
                {
                    await PluginController.TryLoadSupportedAppAsync();
                }
            }
            catch (Exception e)
            {
                _log.Warn("Failed to start badge service", e);
            }
        }

        /// <summary>
        /// 关闭角标服务
        /// </summary>
        public void StopRenleniaBadge()
        {
            if (!_isBadgeConnected)
            {
                return;
            }

            _log.Info("监测服务信号，service->client，收到关闭信号");

            _isBadgeConnected = false;
            CurrentUser = null;
            // The disposed client stays in BadgeNetworkClient until the next StartRenleniaBadge
            // replaces it.
            BadgeNetworkClient?.Dispose();
        }

        /// <summary>
        /// Once initialized, the callback runs at once on the caller's thread, and a null callback
        /// is ignored. Before that, it is queued on OnInit to run during Initialize.
        /// </summary>
        public void UsingInstance(Action<BadgeManager> callback)
        {
            if (Instance != null && _isBadgeManagerInitialized)
            {
                callback?.Invoke(Instance);
            }
            else
            {
                OnInit += callback;
            }
        }

        public void Dispose()
        {
            // Monitoring is cancelled first so the loop stops polling while the static server, the
            // plugins and the client are released.
            _monitorCts?.Cancel();
            _pipeServer?.Dispose();
            PluginController?.Dispose();
            BadgeNetworkClient?.Dispose();
        }

        public void AddLockedFile(GrpcLockInfo lockInfo)
        {
            if (PluginController == null)
            {
                return;
            }

            // TryGet returning true with a null state is treated the same as a path it does not
            // track.
            if (PluginController.TryGet(lockInfo.AbsolutePath, out BadgeState state) && state != null)
            {
                state.Locker = new BadgeMember(lockInfo.UserName, lockInfo.NickName, lockInfo.MachineName);
                state.Features.LockedStatus = lockInfo.GetLockedStatus();
                // Ownership is judged by user name alone. With no current user the argument is
                // null, so the result is false.
                state.Features.IsLockedBySelf = lockInfo.UserName.Equals(CurrentUser?.UserName);
                // The locker counts as online if any viewer of this file has the lock's machine
                // name; an empty Viewers list gives false.
                state.Features.LockerIsOnline = state.Viewers.AsEnumerable().Any(viewer => viewer.MachineName == lockInfo.MachineName);
                state.Features.IsEditor = lockInfo.CurrentBadgeIsEditor();
            }
        }

        public void RemoveLockedFile(string file)
        {
            if (PluginController == null)
            {
                return;
            }

            if (PluginController.TryGet(file, out BadgeState state) && state != null)
            {
                // Resets every field that AddLockedFile sets, back to the unlocked defaults.
                state.Locker = null;
                state.Features.LockedStatus = LockedStatus.Unlocked;
                state.Features.IsLockedBySelf = false;
                state.Features.LockerIsOnline = false;
                state.Features.IsEditor = false;
            }
        }

        public void HandleUpdateFile(GrpcBadgeFile file)
        {
            if (PluginController == null)
            {
                return;
            }

            if (PluginController.TryGet(file.AbsolutePath, out BadgeState state) && state != null)
            {
                // Only strictly newer versions pass. Example: a stored version 3 ignores incoming
                // versions 2 and 3 but accepts 4. The first update for a path, with no stored
                // file, is always accepted.
                if (state.RenleniaFile != null && file.Version <= state.RenleniaFile.Version)
                {
                    return;
                }

                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"{file.SandboxId} 存在新版本文件 {file.RenleniaPath}，最新版本番号：{file.Version}");
                }

                state.RenleniaFile = file;
                // The flag is only raised here; nothing in this class clears it.
                state.Features.HasNewVersion = true;
            }
        }

        /// <summary>
        /// 本地缓存必须 UI 线程里初始化。
        /// </summary>
        private void InitLocalMemory()
        {
            // A new plugin controller is made on every call, but an existing window is reused. Its
            // view model is then given a reference back to the window.
            PluginController = new PluginController();
            if (BadgeWindow == null)
            {
                BadgeWindow = new BadgeWindow();
            }

            BadgeWindowViewModel = BadgeWindow.GetViewModel();
            BadgeWindowViewModel.Window = BadgeWindow;
        }
    }
}
