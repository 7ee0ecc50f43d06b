/*
 * Waits a random startup delay, then asks the server for the current user's queue task status.
 * Status HasOne shows a blinking tray icon and HasNothing a steady one. A null response or any
 * other status shuts the program down. The created icon is kept in TrayIcon so OnExit can dispose
 * it.
 */
using log4net;
using SolsaTec.Wpf.BlinkingTrayIcon.Models;
using SolsaTec.Wpf.BlinkingTrayIcon.Views;
using SolsaTec.Wpf.Controls;
using SolsaTec.Wpf.Infrastructure;
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace SolsaTec.Wpf.BlinkingTrayIcon {
    public class NotificationManager : INotificationManager {
        /* Consts */
        private static readonly int MaxRandomSeconds;
        /* Logger */
        private static readonly ILog Logger;

        /* private fields */

        private readonly IServerApi _serverApi;

        public NotificationManager(IServerApi serverApi) {
            _serverApi = serverApi;
        }

        static NotificationManager() {
            // A missing or unparsable setting gives 0, which disables the delay.
            MaxRandomSeconds = int.TryParse(ConfigurationManager.AppSettings["MaxRandomSeconds"], out var maxSeconds) ? maxSeconds : 0;
            Logger = LogManager.GetLogger(typeof(NotificationManager));
        }

        /* Interface */

        public Controls.BlinkingTrayIcon TrayIcon { get; private set; }

        public async Task Run() {
            // The upper bound is exclusive, so a setting of 10 waits 0 to 9 seconds. A negative
            // setting makes Next throw.
            var seconds = new Random().Next(0, MaxRandomSeconds);
            if (Logger.IsDebugEnabled) {
                Logger.Debug($@"Random wait {seconds} Seconds");
            }
            await TimeSpan.FromSeconds(seconds);
            var response = await _serverApi.QueueTaskStatusAsync(StartupArgs.UserId);
            switch (response?.Status) {
            case "HasOne":
                TrayInitialize(true);
                break;
            case "HasNothing":
                TrayInitialize(false);
                break;
            default:
                await ProcessController.ShutdownAsync();
                break;
            }
        }

        private void TrayInitialize(bool enableBlinking) {
            TrayIcon = new NotificationTrayIcon();
            TrayIcon.SetCurrentValue(Controls.BlinkingTrayIcon.EnableBlinkingProperty, enableBlinking);
        }
    }
}
