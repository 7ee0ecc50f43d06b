/*
 * Keeps running byte totals for downloads and uploads, plus a count of files downloaded since the
 * last notification, and stores the totals as JSON in a property store. RecordDownload,
 * ReportFileDone and RecordUpload update the totals while holding a lock on the instance.
 * ShowDownloadNotification reads and clears the count, shows at most one balloon per ten-second
 * window, and lets a click open the last downloaded file. The constructor loads the saved totals
 * once, and they are written back only when SaveHistory is called; ResetTotals changes only the
 * in-memory copy.
 */
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using Newtonsoft.Json;
using SyvoNor.Utils;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Pri.LongPath;
using log4net;

namespace App.Resources
{
    internal class TrafficMonitor
    {
        /// <summary>
        /// Minimum gap between two balloons; a call that comes sooner returns without showing
        /// anything and leaves the count to grow.
        /// </summary>
        private const long NotificationIntervalMs = 10000L;
        /// <summary>
        /// Absolute path of the most recent download; it names the file in the single-file message
        /// and is what a balloon click opens, even if later downloads replaced it before the click.
        /// </summary>
        private string lastDownloadedPath;
        private int downloadCount;
        private TrafficHistory history;
        private readonly Stopwatch notificationStopwatch = new Stopwatch();
        public TrafficMonitor()
        {
            history = LoadHistory();
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(TrafficMonitor));

        /// <summary>
        /// A LAN download adds size to the grand total and the LAN total and stops there. Otherwise
        /// realSize goes to the real total and the difference goes to the compressed total: size
        /// 100 with realSize 60 adds 100 to the grand total, 60 to real and 40 to compressed.
        /// </summary>
        public void RecordDownload(RenleniaPath path, long size, bool isLan, long realSize)
        {
            lock (this)
            {
                lastDownloadedPath = path.ToAbsolutePath();
                downloadCount++;
                history.totalDownloadSize += size;
                if (isLan)
                {
                    history.totalLanDownloadSize += size;
                    return;
                }
                history.totalRealDownloadSize += realSize;
                history.totalCompressedDownloadSize += size - realSize;
            }
        }

        private void ReportUpload()
        {
            if (SolsaTec.Program.IsProduction)
            {
                return;
            }
            if (!SignInUsersHistory.Instance.HasSentRedEnvelopeData(SyncSession.GetInstance().ApiEndpoint))
            {
                RedEnvelopeHelper.SendFirstFileUploadedRequestAsync();
                return;
            }
            TeaHelper.SendFileUploadedEventAsync(isFirstUpload: false);
        }

        /// <summary>
        /// ReportUpload runs outside the lock so the event requests do not hold it.
        /// </summary>
        /// <summary>DownstreamWriter's name for <see cref="RecordDownload"/> (a finished download).</summary>
        public void ReportFileDone(RenleniaPath path, long size, bool isLan, long realSize)
        {
            RecordDownload(path, size, isLan, realSize);
        }

        /// <summary>
        /// Upload totals are not split into LAN or compressed parts; only the grand and real upload
        /// totals change.
        /// </summary>
        public void RecordUpload(RenleniaPath path, long size, long realSize)
        {
            lock (this)
            {
                history.totalUploadSize += size;
                history.totalRealUploadSize += realSize;
            }
            ReportUpload();
        }
        public void ResetDownloadCount()
        {
            lock (this)
            {
                downloadCount = 0;
            }
        }
        public void ResetTotals()
        {
            lock (this)
            {
                history.totalDownloadSize = 0L;
                history.totalUploadSize = 0L;
                history.totalRealUploadSize = 0L;
                history.totalRealDownloadSize = 0L;
                history.totalCompressedDownloadSize = 0L;
                history.totalLanDownloadSize = 0L;
            }
        }
        /// <summary>
        /// When change notifications are off, the count is cleared so it does not pile up.
        /// Otherwise nothing is shown while no download is recorded. The first balloon starts the
        /// stopwatch; later ones need at least 10000 ms since the previous one. For example, a call
        /// 4 s after the last balloon returns and keeps the count, so a later call reports all of
        /// those files together.
        /// </summary>
        internal void ShowDownloadNotification()
        {
            if (!SyncSession.GetInstance().NotifyChanges)
            {
                ResetDownloadCount();
                return;
            }
            ToolTipIcon icon = ToolTipIcon.Info;
            string title = LocalizedResources.NOTIFYICON_TEXT_SYNCHRONIZED;
            string text;
            EventHandler clickedHandler;
            lock (this)
            {
                if (downloadCount == 0 || lastDownloadedPath == null)
                {
                    return;
                }
                if (!notificationStopwatch.IsRunning)
                {
                    notificationStopwatch.Start();
                }
                else if (notificationStopwatch.ElapsedMilliseconds < NotificationIntervalMs)
                {
                    return;
                }
                notificationStopwatch.Restart();
                clickedHandler = new EventHandler(OnNotificationClicked);
                // Several files give a message with the count; a single file shows its name,
                // shortened to 40 characters.
                if (downloadCount > 1)
                {
                    text = string.Format(LocalizedResources.DOWNLOADED_N_FILES, downloadCount);
                }
                else
                {
                    text = string.Format(LocalizedResources.DOWNLOADED_SINGLE_FILE, StringUtils.ShortenString(Path.GetFileName(lastDownloadedPath), 40));
                }
                // Clearing inside the same lock means any download recorded after this point is
                // counted for the next balloon, not lost.
                ResetDownloadCount();
            }
            // The balloon is requested only after the lock is released.
            RenleniaGUI.Instance.AsyncShowBalloonMsg(icon, title, text, clickedHandler);
        }

        public long TotalDownloadSize
        {
            get
            {
                return history.totalDownloadSize;
            }
        }

        public long TotalUploadSize
        {
            get
            {
                return history.totalUploadSize;
            }
        }

        public long TotalRealDownloadSize
        {
            get
            {
                return history.totalRealDownloadSize;
            }
        }

        public long TotalRealUploadSize
        {
            get
            {
                return history.totalRealUploadSize;
            }
        }

        public long TotalCompressedDownloadSize
        {
            get
            {
                return history.totalCompressedDownloadSize;
            }
        }

        public long TotalLanDownloadSize
        {
            get
            {
                return history.totalLanDownloadSize;
            }
        }
        
        /// <summary>
        /// With no stored value, a fresh history with every total at zero is used; otherwise the
        /// stored JSON is deserialized. This method and SaveHistory read and write the same two
        /// property keys.
        /// </summary>
        private TrafficHistory LoadHistory()
        {
            lock (this)
            {
                string json = PropertyDAO.GetString(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175473), null);
                if (json == null)
                {
                    return new TrafficHistory();
                }
                return JsonUtils.DeserializeObject<TrafficHistory>(json);
            }
        }

        public void SaveHistory()
        {
            lock (this)
            {
                PropertyDAO.Save(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175473), JsonUtils.SerializeObject(history));
            }
        }

        private void OnNotificationClicked(object sender, EventArgs e)
        {
            ShellHelper.OpenFileInExplorer(lastDownloadedPath);
        }

        /// <summary>
        /// OptOut serialization makes every public field a JSON member, so a field added here is
        /// also written to and read from the stored JSON.
        /// </summary>
        [JsonObjectAttribute(MemberSerialization.OptOut)]
        private class TrafficHistory
        {
            public long totalDownloadSize;
            public long totalUploadSize;
            public long totalRealDownloadSize;
            public long totalRealUploadSize;
            public long totalCompressedDownloadSize;
            public long totalLanDownloadSize;

            public TrafficHistory()
            {
            }
        }
    }
}
