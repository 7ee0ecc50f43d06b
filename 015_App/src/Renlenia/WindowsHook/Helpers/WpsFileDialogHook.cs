using System.Threading.Tasks;
using System.Windows;
using log4net;
using Renlenia.WindowsHook.Views;

namespace Renlenia.WindowsHook.Helpers
{
    /// <summary>
    /// Puts the "jump to sync folder" button over WPS file dialogs: SetHook creates the button's
    /// window and installs its WinEvent hooks; the window asks NotifyQuickSwitchAsync and
    /// IsQuickSwitchEnabled before it shows itself.
    /// </summary>
    public static class WpsFileDialogHook
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WpsFileDialogHook));

        private static FolderQuickSwitchView _view;

        /// <summary>
        /// Whether the button may be shown. The client has no call that reports its quick-switch
        /// setting to this helper, so the button stays enabled while the helper runs.
        /// </summary>
        public static bool IsQuickSwitchEnabled { get; private set; } = true;

        /// <summary>Called on the UI thread from App.OnInitialized; a second call does nothing.</summary>
        public static void SetHook()
        {
            if (_view != null) return;
            _view = new FolderQuickSwitchView();
            _view.SetWpsFileDialogHook();
            Application.Current.Exit += (s, e) => _view.Close();
            Logger.Info("WPS file dialog hook set.");
        }

        /// <summary>Told each time the button is about to appear over a dialog.</summary>
        public static Task NotifyQuickSwitchAsync()
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Quick switch button shown over a file dialog.");
            return Task.CompletedTask;
        }
    }
}
