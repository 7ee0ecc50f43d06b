/*
 * Backs the tray icon view with an exit command that shuts the process down, a left-click command
 * that opens the gift task URL, and a bindable blinking flag. A successful open stops the blinking
 * and sends the analytics event. A failed open leaves the icon blinking so the user can click
 * again.
 */
using System.Windows;
using System.Windows.Input;
using log4net;
using SolsaTec.Wpf.BlinkingTrayIcon.Views;
using SolsaTec.Wpf.Infrastructure;
using SolsaTec.Wpf.Infrastructure.Commands;
using Prism.Mvvm;
using System.Threading.Tasks;

namespace SolsaTec.Wpf.BlinkingTrayIcon.ViewModels
{
    public class NotificationTrayIconViewModel : BindableBase
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(NotificationTrayIconViewModel));
        BlinkingTrayIconClient _blinkingTrayIconClient;
        readonly ICommand _shutdownCommand;
        readonly ICommand _leftClickCommand;

        public NotificationTrayIconViewModel()
        {
            _shutdownCommand = new RelayCommandAsync(ProcessController.ShutdownAsync);
            _leftClickCommand = new RelayCommandAsync(OpenGiftTaskUrlAsync);
        }

        public ICommand ExitCommand => _shutdownCommand;

        public ICommand LeftClickCommand => _leftClickCommand;

        // 指定 true 时闪烁托盘图标，否则为静止状态
        bool _enableBlinking = true;
        public bool EnableBlinking
        {
            get => _enableBlinking;
            set => SetProperty(ref _enableBlinking, value);
        }

        Task OpenGiftTaskUrlAsync()
        {
            // Opening the URL and sending the event run on a thread-pool thread, not on the thread
            // that raised the click.
            return Task.Run(() =>
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Click the Renlenia tray icon in the notification bar manually, will open url");
                }

                // Created lazily on the first click and reused for later clicks.
                if (_blinkingTrayIconClient == null)
                {
                    _blinkingTrayIconClient = new BlinkingTrayIconClient();
                }
            
                var isSucceed = _blinkingTrayIconClient.OpenGiftTaskUrl();
                if (isSucceed)
                {
                    // SetProperty raises the change notification, so the bound view stops
                    // blinking.
                    EnableBlinking = false;
                    TeaHelper.SendNoticeOpenActivityHomePage();
                }
            });
        }
    }
}
