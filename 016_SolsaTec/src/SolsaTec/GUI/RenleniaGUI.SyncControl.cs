/*
 * Hosts the tray form's sync controls: it opens helper windows, switches accounts, pauses or
 * resumes sync, and handles a window message that toggles the main form. Methods named Async queue
 * their work onto the form's UI thread with BeginInvoke and return at once, so worker threads can
 * call them once the window handle exists. Account switching removes each sandbox's shortcut
 * registration before it notifies the watchdog and exits. Pausing or resuming updates the context,
 * the main form's menu text and the tray icon together.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.ContextMenuHandle.FileHistory;
using SolsaTec.ContextMenuHandle.ResourceShare;
using SolsaTec.Exe;
using SolsaTec.Shared;
using SolsaTec.Upgrade;
using SolsaTec.Visualization;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Windows.Forms;
namespace SolsaTec.GUI
{
    public partial class RenleniaGUI : Form
    {
        public void AsyncShowPubLinkWindow(RenleniaPath nsPath)
        {
            // BeginInvoke throws if the form's handle has not been created yet, so these helpers
            // only work after the form is shown or its handle is forced.
            BeginInvoke(new EventHandler((sender, args) =>
            {
                new PubByLinkWindow(nsPath).Show();
            }));
        }

        public void AsyncShowFileHistoryForm(RenleniaPath nsPath)
        {
            BeginInvoke(new EventHandler((sender, args) =>
            {
                new FileHistoryForm(nsPath).Show();
            }));
        }

        public void AsyncCreateNewPlaceholderSandbox()
        {
            BeginInvoke(new EventHandler((sender, args) =>
            {
                new CreatePlaceholderSandboxForm().Show();
            }));
        }

        private void OnSwitchAccountClicked(object sender, EventArgs e)
        {
            this.SyncSwitchAccount();
        }

        public void SyncSwitchAccount()
        {
            var dr = MessageBox.Show(LocalizedResources.SWITCH_ACCOUNT_MSG.Replace(ProductName, SolsaTec.Resource.Environment.CompanyProductName),
                LocalizedResources.TIPS_TITLE,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (dr != DialogResult.OK)
            {
                return;
            }

            // After the user confirms, each sandbox is checked for a stored shortcut setting. When
            // that setting exists and its show flag is set, the registry shortcut for its clsid is
            // deleted, and then its property row. A missing setting, or one whose show flag is
            // false, is left as it is.
            var sandboxMgr = SandboxRegistry.Instance;
            foreach (var sandbox in sandboxMgr.Sandboxes)
            {
                var ctx = sandboxMgr.FindContext(sandbox);
                var shortcutSettingsEntity = SolsaTec.DAO.PropertyDAO.Get(DAO.RenleniaDb.Instance,
                    ctx.ConfigTableName,
                    Const.KEY_SHORTCUT_SETTINGS);

                if (shortcutSettingsEntity != null)
                {
                    var value = JsonUtils.DeserializeObject<SandboxManager.ShortcutSettingsEntity>(
                        shortcutSettingsEntity.Value);

                    if (value.show)
                    {
                        RegistryUtils.TryDeleteShortcut(value.clsid);
                        SolsaTec.DAO.PropertyDAO.Delete(
                            DAO.RenleniaDb.Instance,
                            ctx.ConfigTableName,
                            Const.KEY_SHORTCUT_SETTINGS);
                    }
                }
            }

            // The watchdog is told about the switch before SyncExit(false) runs, which is the last
            // step.
            WatchDogNotifier.SwitchAccount(StringTable.DecodeString(9874));

            SyncExit(false);
        }

        private void OnPauseSyncClicked(object sender, EventArgs e)
        {

            // The pause flag passed here is the negation of the session's TelemetryEnabled value:
            // false pauses and true resumes. A balloon is shown because the one-argument overload
            // supplies true.
            AsyncPauseSync(!SyncSession.GetInstance().TelemetryEnabled);
        }

        public void AsyncSyncFolderConfigDialog(long sndId)
        {
            BeginInvoke(new EventHandler((sender, args) =>
            {
                // The sandbox is looked up by id when the queued delegate runs on the UI thread,
                // not when this method is called. The dialog is owned by the form's singleton
                // instance.
                new SyncFolderConfigDialog(SandboxCache.Instance.FindSandboxById(sndId)).Show(RenleniaGUI.Instance);
            }));
        }

        public void AsyncPauseSync(bool isPause, bool showBallon)
        {
            BeginInvoke(new EventHandler(delegate
            {
                // All three parts move together: the context state, the main form's menu label
                // (only if the main form exists) and the tray icon's pause or resume thread.
                if (isPause)
                {
                    RenleniaContext.Instance.PauseSync(showBallon);
                    if (this.mainForm != null)
                    {
                        this.mainForm.pauseToolStripMenuItem.Text = LocalizedResources.RESUME_SYNC;
                    }
                    TrayIconWidget.Instance.EvokePauseThread();
                }
                else
                {
                    RenleniaContext.Instance.ResumeSync();
                    if (this.mainForm != null)
                    {
                        this.mainForm.pauseToolStripMenuItem.Text = LocalizedResources.PAUSE_SYNC;
                    }
                    TrayIconWidget.Instance.EvokeResumeThread();
                }
            }));
        }

        public void AsyncPauseSync(bool isPause)
        {
            AsyncPauseSync(isPause, true);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Message 786 toggles the main form. A visible main form is hidden and this form is
            // minimized, while a null or hidden main form is shown. All other messages go to the
            // base handler.
            if (m.Msg == 786)
            {
                // Because == binds tighter than ??, this reads as Visible ?? false, so a null
                // mainForm takes the else branch.
                if (this.mainForm?.Visible ?? false == true)
                {
                    this.mainForm.Hide();
                    this.WindowState = FormWindowState.Minimized;
                }
                else
                {
                    this.ShowMainForm(true);
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        public void UnZipCustomResourcesZip()
        {
            var customResourcesZipPath = DirectoryUtils.RENLENIA_CUSTOMIZATIOM_FILE;
            if (Pri.LongPath.File.Exists(customResourcesZipPath) == false)
            {
                return;
            }

            // Extraction runs asynchronously. The zip is deleted only when the callback reports
            // success, so a failed extraction leaves it in place for a later attempt.
            CustomizationManager.Instance.ExtractCustomizationAsync(customResourcesZipPath, new Action<bool>(extracted =>
            {
                if (!extracted)
                {
                    return;
                }

                File.Delete(customResourcesZipPath);
                logger.Info("Deletting customization file: " + customResourcesZipPath + "done");
            }));
        }

        private void EnsureFreeDiskSpace()
        {
            try
            {
                // The threshold is 52428800 bytes, which is 50 × 1024 × 1024, or 50 MiB, of free
                // space on the ApplicationData drive. Retry re-checks the free space, and Cancel
                // calls SyncExit(true).
                while (DirectoryUtils.GetAvailableSpace(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)) < 52428800L)
                {
                    logger.Warn("Not enough disk space for profile folder");
                    if (MessageBox.Show(
                        LocalizedResources.LIMITED_FREE_SPACE_CLEAN_THEN_RESTART,
                        LocalizedResources.TIPS_TITLE,
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Warning) == DialogResult.Cancel)
                    {
                        SyncExit(true);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while checking is logged and swallowed, so startup
                // continues.
                logger.Error("Failed to asserting disk space: ", e);
            }
        }

        private void OnSyncFolderVisualizerClicked(object sender, EventArgs e)
        {
            // The singleton is cached on first click. That first click starts the visualizer, and
            // later clicks open its host URL in the browser.
            if (syncFolderVisualizer == null)
            {
                syncFolderVisualizer = SyncFolderVisualizer.Instance;
            }

            if (syncFolderVisualizer.IsStarted == false)
            {
                syncFolderVisualizer.Start();
            }
            else
            {
                syncFolderVisualizer.OpenHostUrlInWebBrowser();
            }
        }

        public void WakeupSyncThread()
        {
            // Copying the field to a local keeps the null check and the Wakeup call on the same
            // reference, even if another thread clears the field in between.
            SyncThread st = this.syncThread;
            if (st == null)
            {
                return;
            }
            st.Wakeup();
        }

        public void WakeupUpgradeThread()
        {
            this.upgradeThread?.Wakeup();
        }

        public void AsyncShowUploadFilesForm(SandboxIdentifier identifier, string filePath)
        {
            BeginInvoke(new EventHandler(delegate
            {
                new UploadFilesForm(filePath, identifier).Show();
            }));
        }

        protected override void Dispose(bool disposing)
        {
            // This is the standard designer pattern: managed components are released only on an
            // explicit dispose, not during finalization.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
