/*
 * Shows the current sync state in a small panel: an icon, a title, a shortened detail line and a
 * pause/resume button. A background thread polls the notify state every second and builds the
 * detail text from the current command, locked files or sync errors. It hands that text to the UI
 * thread only when `IfNeedRefresh` reports a change. Transfer rates are smoothed by a static
 * moving average that is shared by every instance and cleared whenever the state is Online.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Pri.LongPath;
using SolsaTec.Common;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.Exceptions;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.GUI.UI;
using App.Resources;
using Strings = Downstream.Strings;

namespace SolsaTec.GUI.MainFormControl
{
    public class SyncStatusPanel : UserControl
    {
        private const int DEFAULT_NOTIFY_INTERVAL = 1000;
        private const int TEXT_MARGIN = 24;
        /// <summary>
        /// Created in the constructor but started only in `OnLoad`, once the control is loading
        /// outside the designer.
        /// </summary>
        private Thread m_notifyThread;
        /// <summary>
        /// Last state and text passed by reference to `IfNeedRefresh`, which decides whether a
        /// repaint is needed.
        /// </summary>
        private NotifyIconStat m_notifyStat;
        private string m_currentCmdText;
        /// <summary>
        /// Picks the Resume or Pause face of the button. `Refresh` clears it for every state except
        /// Paused.
        /// </summary>
        private bool m_syncPaused = false;
        /// <summary>
        /// Absolute path of the command seen in the latest Syncing poll. A click on the detail
        /// label opens it in Explorer.
        /// </summary>
        private string m_currentParentPath;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox syncIconPanel;
        private System.Windows.Forms.Label state;
        private System.Windows.Forms.Label content_label;
        private SolsaTec.GUI.UI.ExButton pauseSyncButton;
        private System.Windows.Forms.ToolTip toolTip;

        public SyncStatusPanel()
        {
            InitializeComponent();
            pauseSyncButton.FlatAppearance.BorderColor = MainForm.COLOR_BORDER;

            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            m_notifyThread = new Thread(UpdateNotification);
            m_notifyThread.IsBackground = true;
        }

        private static readonly ILog log = LogManager.GetLogger(
            typeof(SyncStatusPanel));
        /// <summary>
        /// Holds the last rates sampled by `EnqueueAndGetAvg`. Being static, it and `sum` are
        /// shared by all panels and reset from `RefreshNotify` when the state is Online.
        /// </summary>
        private static Queue<long> templiRateQueue = new Queue<long>();
        private static long sum = 0;
        /// <summary>
        /// Keeps a running sum over at most 10 samples and returns their integer mean. For example,
        /// samples 100, 200 and 300 give 600 / 3 = 200. When an 11th sample arrives, the oldest is
        /// dequeued and subtracted, so the window never exceeds 10. The count is at least 1 after
        /// the enqueue, so the division cannot be by zero.
        /// </summary>
        private static long EnqueueAndGetAvg(long x)
        {
            templiRateQueue.Enqueue(x);
            sum += x;
            const int maxSize = 10;
            if (templiRateQueue.Count > maxSize)
            {
                sum -= templiRateQueue.Dequeue();
            }

            return sum / templiRateQueue.Count;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            // The hover and normal handlers only recolour the text; the paint handler chooses the
            // hover icon from the button's own `State`.
            this.pauseSyncButton.HoverMouse += this.OnHoverMouseInPauseSyncButton;
            this.pauseSyncButton.NormalMouse += this.OnNormalMouseInPauseSyncButton;

            this.m_syncPaused = SyncSession.GetInstance().TelemetryEnabled;
            // Polling begins here, not in the constructor, so `RefreshNotify` runs only once the
            // control is loading.
            this.m_notifyThread.Start();
        }

        private void UpdateNotification()
        {
            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            // Ends only when the control is disposed. While no handle exists, it skips the refresh
            // and keeps polling, so changes appear at most about one second late.
            while (true)
            {
                if (this.IsDisposed)
                {
                    break;
                }

                if (this.IsHandleCreated)
                    RefreshNotify();

                Thread.Sleep(DEFAULT_NOTIFY_INTERVAL);
            }
        }


        /// <summary>
        /// Runs on the polling thread and builds only the detail text; every control change happens
        /// later in `Refresh` through `DoRefresh`.
        /// </summary>
        private void RefreshNotify()
        {
            var stat = NotifyIconRefreshThread.GetNotifyStat();
            string text = string.Empty;

            if (stat == NotifyIconStat.Syncing)
            {
                var currentCommand = SyncSession.GetInstance().CurrentCommand;
                if (currentCommand != null)
                {
                    this.m_currentParentPath = currentCommand.RenleniaPath.ToAbsolutePath();
                    text = SyncStatusPanel.BuildMsgOnCurrentCommand(currentCommand);
                }
            }
            else if (stat == NotifyIconStat.Online)
            {
                // Locked files set the detail text, but a sync-error message set further down
                // replaces it.
                var lockedSize = SandboxRegistry.Instance.CountLockedFiles();
                if (lockedSize > 0)
                {
                    text = string.Format(LocalizedResources.SYNC_COMPLETED_LOCK_FILES_BE_SYNCED_LATER, lockedSize);
                }

                // Clears the rate average so the next Syncing period starts from fresh samples.
                templiRateQueue.Clear();
                sum = 0;

                if (SyncErrorMgr.Instance.HasError)
                {
                    text = string.Format(LocalizedResources.MEET_X_SYNC_ERRORS, SyncErrorMgr.Instance.ErrorCount);
                    // Called on every poll while errors exist and the state stays Online.
                    RenleniaGUI.PromptUserSyncErrorOccurs(text);
                }
            }
            else if (stat == NotifyIconStat.Error)
            {
                text = SyncSession.GetInstance().UserLocale;
                text = string.IsNullOrEmpty(text) ? string.Empty : text;
            }

            // The last state and text go by reference so the helper can compare them with the new
            // values and keep them. `DoRefresh` runs only when it reports a change.
            if (NotifyIconRefreshThread.IfNeedRefresh(
                    ref this.m_notifyStat, ref this.m_currentCmdText, stat, text))
            {
                this.DoRefresh(stat, text);
            }
        }

        /// <summary>
        /// Marshals `Refresh` onto the UI thread with a blocking `Invoke`.
        /// </summary>
        private void DoRefresh(NotifyIconStat stat, string text)
        {
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            try
            {
                this.Invoke((EventHandler)((_, e) => this.Refresh(stat, text)));
            }
            catch (InvalidOperationException error)
            {
                log.Warn("Message loop not ready, seems we are going to dispose", error);
            }
        }

        private void Refresh(NotifyIconStat stat, string text)
        {
            // Every state except Paused clears the flag, so the button shows Pause for all of
            // them.
            m_syncPaused = false;

            Image img;
            string statTitle;
            string statText;
            switch (stat)
            {
                case NotifyIconStat.Error:
                    {
                        img = LocalizedResources.sync_failed_icon;
                        statTitle = LocalizedResources.SYNC_FAILED;
                        statText = string.IsNullOrEmpty(text) ?
                            LocalizedResources.NOTIFYICON_ERROR : text;
                    }
                    break;

                case NotifyIconStat.Paused:
                    {
                        m_syncPaused = true;
                        img = LocalizedResources.sync_pause_icon;
                        statTitle = LocalizedResources.PAUSED;
                        statText = string.Empty;
                    }
                    break;

                case NotifyIconStat.Offline:
                    {
                        img = LocalizedResources.sync_failed_icon;
                        statTitle = LocalizedResources.SYNC_FAILED;
                        statText = LocalizedResources.NOTIFYICON_TEXT_OFFLINE;
                    }
                    break;

                case NotifyIconStat.Syncing:
                    {
                        img = LocalizedResources.syncing_icon;
                        statTitle = LocalizedResources.SYNCING;
                        statText = string.IsNullOrEmpty(text) ?
                            LocalizedResources.FINDING_DIFFS : text;
                    }
                    break;
                case NotifyIconStat.TrafficRateExhausted:
                    {
                        img = LocalizedResources.sync_failed_icon;
                        statTitle = LocalizedResources.SYNC_FAILED;
                        statText = LocalizedResources.NOTIFYICON_TEXT_TRAFFIC_RATE_EXHAUSTED;
                    }
                    break;

                case NotifyIconStat.ProAccountRateExhausted:
                    {
                        img = LocalizedResources.sync_failed_icon;
                        statTitle = LocalizedResources.SYNC_FAILED;
                        statText = LocalizedResources.NOTIFYICON_TEXT_PROACCOUNT_RATE_EXHAUSTED;
                    }
                    break;

                case NotifyIconStat.AuthFailed:
                    {
                        img = LocalizedResources.sync_failed_icon;
                        statTitle = LocalizedResources.SYNC_FAILED;
                        statText = LocalizedResources.NOTIFYICON_TEXT_AUTH_FAILED;
                    }
                    break;
                case NotifyIconStat.Online:
                    {
                        img = LocalizedResources.sync_success_icon;
                        statTitle = LocalizedResources.SYNC_FINISHED;
                        statText = string.IsNullOrEmpty(text) ?
                            string.Empty : text;
                    }
                    break;

                // A state value with no case here throws on the UI thread from inside `Invoke`.
                default:
                    throw new ApplicationException(Strings.EXC_UNSUPPORTED_NOTIFYSTATE + stat.ToString());
            }

            SyvoNor.Utils.Preconditions.CheckNotNull(img);
            SyvoNor.Utils.Preconditions.CheckNotNull(statTitle);
            SyvoNor.Utils.Preconditions.CheckNotNull(statText);

            syncIconPanel.Image = img;
            state.Text = statTitle;
            // The label gets at most 36 characters' worth of shortened text. The tooltip carries
            // the full text only when shortening changed it; otherwise it is cleared with null.
            var content = StringUtils.ShortenString(statText, 36);
            content_label.Text = content;
            this.toolTip.SetToolTip(this.content_label, content.Equals(statText) ? null : statText);
            // Forces `OnPaintPauseSyncButton` to redraw with the updated `m_syncPaused`.
            pauseSyncButton.Invalidate();
        }

        /// <summary>
        /// Only download and upload commands get rate and time figures. A folder-listing command
        /// with a target path returns the listing prefix plus the folder name. Any other command
        /// type returns just the file name. A `SetPathCapsCommand` with a null `TargetPath` falls
        /// through to the rate code with rate 0, so it yields the analyzing message.
        /// </summary>
        public static string BuildMsgOnCurrentCommand(ICommand currentCommand)
        {
            string fileName = Path.GetFileName(currentCommand.RenleniaPath.ToAbsolutePath());
            bool bUpStream = true;
            long trafficRate = 0;
            long remainSeconds = 0;

            if (currentCommand is DownstreamObjectCommand)
            {
                trafficRate = SyncSession.GetInstance().TransferDownloadCount;
                bUpStream = false;
            }
            else if (currentCommand is UpstreamCommand)
            {
                trafficRate = SyncSession.GetInstance().TransferUploadCount;
                bUpStream = true;
            }
            else if (currentCommand is SetPathCapsCommand)
            {
                var format = LocalizedResources.NOTIFY_ICON_MSG_LISTING_FOLDER;
                var parentPath = ((SetPathCapsCommand)currentCommand).TargetPath;
                if (parentPath != null)
                {
                    return format + Path.GetFileName(parentPath.ToAbsolutePath());
                }
            }
            else
            {
                return fileName;
            }

            // Every download, upload or null-target listing poll adds a sample, including zeros,
            // so the average drops toward 0 when transfer stalls.
            trafficRate = EnqueueAndGetAvg(trafficRate);
            if (trafficRate > 0)
            {
                // The time left comes from the session only when the averaged rate is positive;
                // otherwise it stays 0.
                remainSeconds = SyncSession.GetInstance().ReserveTransferQuota(trafficRate);
            }

            var queueSize = SyncSession.GetInstance().PendingCommandCount;

            return BuildMsgOnCurrentCommand(fileName, bUpStream, trafficRate, remainSeconds, queueSize);
        }
        /// <summary>
        /// Both checks reject negative values; note that the `remainSeconds` check reuses the rate
        /// message.
        /// </summary>
        public static string BuildMsgOnCurrentCommand(string fileName,
                                                                bool bUpStream,
                                                                long trafficRate,
                                                                long remainSeconds,
                                                                long queueSize)
        {
            SyvoNor.Utils.Preconditions.CheckArgument(trafficRate >=
                0, Strings.PRE_TRAFFIC_RATE_SMALLER_THAN_ZERO);
            SyvoNor.Utils.Preconditions.CheckArgument(remainSeconds >=
                0, Strings.PRE_TRAFFIC_RATE_SMALLER_THAN_ZERO);

            // No information about traffic rate is available.
            if (trafficRate == 0)
            {
                return string.Format(Strings.CMD_NOTIFYICON_MSG_NO_TRAFFIC,
                    LocalizedResources.ANALYZING, fileName);
            }

            string uploadOrDownload = bUpStream ? LocalizedResources.NOTIFY_ICON_MSG_UPLOADING :
                LocalizedResources.NOTIFY_ICON_MSG_DOWNLOADING;
            // The rate is shortened by `ToShortFormatSize` and suffixed with "/s", then the
            // remaining-time text from `RemainTimeString` is appended. The pending queue size
            // fills the files-remaining part.
            string rateStr = BasicUtils.ToShortFormatSize((double)trafficRate) + "/s";
            rateStr += NotifyIconRefreshThread.RemainTimeString(remainSeconds);
            string remainStr = string.Format(LocalizedResources.REMAIN_N_FILES_TO_SYNC, queueSize);

            return string.Format(Strings.CMD_NOTIFYICON_MSGFORMAT,
                uploadOrDownload, fileName, rateStr, remainStr);
        }

        /// <summary>
        /// In the Online state, sync errors take precedence over locked files, and each opens its
        /// own form. Otherwise, the click opens the last syncing command's path, provided it still
        /// exists as a file.
        /// </summary>
        private void OnClickContentLabel(object sender, EventArgs e)
        {
            if (NotifyIconRefreshThread.GetNotifyStat() == NotifyIconStat.Online)
            {
                if (SyncErrorMgr.Instance.HasError)
                {
                    RenleniaGUI.Instance.AsyncShowSyncErrorsForm();
                    return;
                }
                else if (SandboxRegistry.Instance.CountLockedFiles() > 0)
                {
                    RenleniaGUI.Instance.AsyncShowLockedFilesForm();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(this.m_currentParentPath) && File.Exists(this.m_currentParentPath))
            {
                ShellHelper.OpenFileInExplorer(this.m_currentParentPath);
            }
        }

        private void OnClickPauseSyncButton(object sender, EventArgs e)
        {
            // Sets the flag from the session's `TelemetryEnabled`, repaints the button and passes
            // the new flag to `AsyncPauseSync`.
            m_syncPaused = !SyncSession.GetInstance().TelemetryEnabled;
            pauseSyncButton.Invalidate();

            RenleniaGUI.Instance.AsyncPauseSync(m_syncPaused);
        }

        /// <summary>
        /// Paints the panel itself, not the button. It draws border lines across the top row and
        /// the bottom row, which is `Height - 1` so the line stays inside the client area.
        /// </summary>
        private void HandlePauseButtonPaint(object sender, PaintEventArgs e)
        {
            var width = Height - 1;
            using (var pen = new Pen(MainForm.COLOR_BORDER))
            {
                Graphics g = e.Graphics;
                g.DrawLine(pen, 0, 0, this.Width, 0);
                g.DrawLine(pen, 0, width, this.Width, width);
            }
        }

        private void OnNormalMouseInPauseSyncButton(object sender, EventArgs e)
        {
            pauseSyncButton.ForeColor = SystemColors.ControlText;
        }

        private void OnHoverMouseInPauseSyncButton(object sender, EventArgs e)
        {
            pauseSyncButton.ForeColor = MainForm.COLOR_ACTIVE;
        }

        private void OnPaintPauseSyncButton(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;

            string btnText = null;
            Image btnImg = null;
            // Any nonzero button `State` counts as hover and selects both the hover icon and the
            // active colour.
            var hover = (int)(this.pauseSyncButton.State) != 0;

            if (m_syncPaused)
            {
                btnText = LocalizedResources.RESUME;
                btnImg = hover ? LocalizedResources.resume_sync_hover_icon :
                    LocalizedResources.resume_sync_icon;
            }
            else
            {
                btnText = LocalizedResources.PAUSE;
                btnImg = hover ? LocalizedResources.pause_sync_hover_icon :
                    LocalizedResources.pause_sync_icon;
            }

            Size size = this.pauseSyncButton.Size;
            int textPadding = 4;
            Size statusIconSize = new Size(16, 16);
            Size btnTextSize = TextRenderer.MeasureText(g, btnText,
                this.pauseSyncButton.Font);

            // Centres the 16-pixel icon, 4 pixels of padding and the measured text as one block.
            // For example, a 100-wide button with 40-wide text gives (100 - 60) / 2 = 20, so the
            // icon is drawn at 20 and the text at 40.
            int offsetX = (size.Width - (statusIconSize.Width +
                btnTextSize.Width + textPadding)) / 2;
            int offsetY = (size.Height - statusIconSize.Height) / 2;

            g.DrawImage(btnImg, offsetX, offsetY, statusIconSize.Width,
                statusIconSize.Height);

            offsetX = offsetX + statusIconSize.Width + textPadding;
            offsetY = (size.Height - btnTextSize.Height) / 2;

            Color foreColor = hover ? MainForm.COLOR_ACTIVE : this.pauseSyncButton.ForeColor;
            TextRenderer.DrawText(g, btnText, this.pauseSyncButton.Font,
                new Point(offsetX, offsetY), foreColor, TextFormatFlags.NoPadding);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four child controls, applies resources and wires click and paint handlers. It
        /// also hooks `Load` to `OnLoad`, which starts polling.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncStatusPanel));
            this.syncIconPanel = new System.Windows.Forms.PictureBox();
            this.state = new System.Windows.Forms.Label();
            this.content_label = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pauseSyncButton = new SolsaTec.GUI.UI.ExButton();
            ((System.ComponentModel.ISupportInitialize)(this.syncIconPanel)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.syncIconPanel, StringTable.DecodeString(119788));
            this.syncIconPanel.Name = StringTable.DecodeString(119788);
            this.syncIconPanel.TabStop = false;
            resources.ApplyResources(this.state, StringTable.DecodeString(119817));
            this.state.Name = StringTable.DecodeString(119817);
            resources.ApplyResources(this.content_label, StringTable.DecodeString(119846));
            this.content_label.Cursor = System.Windows.Forms.Cursors.Hand;
            this.content_label.Name = StringTable.DecodeString(119846);
            this.content_label.Click += new System.EventHandler(this.OnClickContentLabel);
            resources.ApplyResources(this.pauseSyncButton, StringTable.DecodeString(119869));
            this.pauseSyncButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.pauseSyncButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.pauseSyncButton.Name = StringTable.DecodeString(119869);
            this.pauseSyncButton.UseVisualStyleBackColor = true;
            this.pauseSyncButton.Click += new System.EventHandler(this.OnClickPauseSyncButton);
            this.pauseSyncButton.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintPauseSyncButton);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pauseSyncButton);
            this.Controls.Add(this.content_label);
            this.Controls.Add(this.state);
            this.Controls.Add(this.syncIconPanel);
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.Name = StringTable.DecodeString(119888);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HandlePauseButtonPaint);
            ((System.ComponentModel.ISupportInitialize)(this.syncIconPanel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
