using System.Windows.Forms;
using App.Resources;
using SolsaTec.Context;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Pauses and resumes syncing for the whole client. The sync thread reads the runtime context's
    /// IsPaused; the tray refresh and the pause menu items read the session's TelemetryEnabled.
    /// </summary>
    public sealed class RenleniaContext
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(RenleniaContext));

        public static RenleniaContext Instance { get; } = new RenleniaContext();

        private RenleniaContext()
        {
        }

        public void PauseSync(bool showBalloon)
        {
            SyncSession.GetInstance().TelemetryEnabled = true;
            RuntimeContext.GetContext().IsPaused = true;
            log.Info("Sync paused");
            if (showBalloon)
            {
                RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info,
                    LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_PAUSED,
                    LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_PAUSED, null);
            }
        }

        public void ResumeSync()
        {
            SyncSession.GetInstance().TelemetryEnabled = false;
            RuntimeContext.GetContext().IsPaused = false;
            log.Info("Sync resumed");
            RenleniaGUI.Instance.WakeupSyncThread();
        }
    }
}
