/*
 * Tray icon contract: guest and exit flags, balloon tips with an attached action, icon and tooltip
 * state, and fixed notifiers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI
{
    public interface ITaskbarIconController
    {
        bool IsGuest { get; set; }
        bool CanExit { get; set; }
        void ShowBalloonTip(ToolTipIcon symbol, string title, string message, Action action);
        /// <summary>
        /// Both arguments default to null, and the tooltip text comes from a factory rather than a
        /// fixed string.
        /// </summary>
        void SetState(Icon icon = default(Icon), Func<string> tipFactory = default(Func<string>));
        void ShowWeChatBindingNotifier();
        void ShowAutoStartNotifier();
        void ShowUpgradeCompletedNotifier();
        void ShowQuotaExhaustedNotifier(bool isExhausted);
        void ShowRechargeNotifier(int remainingDays);
        void ShowUpgradeNetFxNotifier(string netFxInstallerPath);
        void ShowFirstUploadNotifier();
    }
}
