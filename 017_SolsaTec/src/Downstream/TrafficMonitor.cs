/*
 * Keeps running download and upload byte totals in a TrafficHistory record that is read as JSON
 * from the property store when the monitor is built and written back only by SaveHistory. Each
 * download also bumps a pending-file counter and remembers the last file's path.
 * ShowDownloadNotification turns these into at most one tray notification per 10 seconds, then
 * clears the counter. Every write to the totals and counters takes mSyncRoot.
 */
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System.Diagnostics;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;

namespace Downstream;

internal class TrafficMonitor
{
    private static readonly ILog log = LogManager.GetLogger(typeof(TrafficMonitor));
    /// <summary>
    /// Minimum gap between two download notifications, measured by watch.
    /// </summary>
    private const long NotifyDelayMillis = 10000;

    private string lastFileName;
    private int downloadedFiles;
    private TrafficHistory traff;

    private readonly object mSyncRoot = new();
    private readonly Stopwatch watch = new();

    public TrafficMonitor()
    {
        this.traff = this.LoadTrafficHistory();
    }

    public void RecordDownload(RenleniaPath file, long totalSize, bool isLan, long realDataSize)
    {
        lock (this.mSyncRoot)
        {
            this.lastFileName = file.ToAbsolutePath();
            this.downloadedFiles++;
            // Monitor locks are re-entrant, so AddDownloadedBytes taking mSyncRoot again from
            // inside this lock does not block.
            this.AddDownloadedBytes(totalSize, isLan, realDataSize);
        }
    }

    public void AddDownloadedBytes(long totalSize, bool isLan, long realDataSize)
    {
        lock (this.mSyncRoot)
        {
            // Every download counts toward the overall total. LAN bytes go only to the LAN total.
            // Other downloads split into real and compressed parts; for example totalSize 1000
            // with realDataSize 600 adds 600 to real and 400 to compressed.
            this.traff.totalDownloadSize += totalSize;
            if (isLan)
            {
                this.traff.totalLanDownloadSize += totalSize;
            }
            else
            {
                this.traff.totalRealDownloadSize += realDataSize;
                this.traff.totalCompressedDownloadSize += totalSize - realDataSize;
            }
        }
    }

    private static void NotifyUpload()
    {
        if (FeatureFlags.IsDisabled)
        {
            return;
        }

        ActivityHubHelper.SendUploadFileEventAsync();
        TeaHelper.SendUploadFileEventAsync();
    }

    public void RecordUpload(RenleniaPath file, long totalSize, long realDataSize)
    {
        lock (this.mSyncRoot)
        {
            this.traff.totalUploadSize += totalSize;
            this.traff.totalRealUploadSize += realDataSize;
        }
        // Called after the lock is released, so the two event sends do not run while the lock is
        // held.
        NotifyUpload();
    }

    public void ResetPendingCount()
    {
        lock (this.mSyncRoot)
        {
            this.downloadedFiles = 0;
        }
    }

    /// <summary>
    /// Clears only the in-memory byte totals, not the pending file count; the stored copy changes
    /// only when SaveHistory is called afterwards.
    /// </summary>
    public void ResetTotals()
    {
        lock (this.mSyncRoot)
        {
            this.traff.totalDownloadSize = 0;
            this.traff.totalUploadSize = 0;
            this.traff.totalRealUploadSize = 0;
            this.traff.totalRealDownloadSize = 0;
            this.traff.totalCompressedDownloadSize = 0;
            this.traff.totalLanDownloadSize = 0;
        }
    }

    internal void ShowDownloadNotification()
    {
        if (!UserSession.GetInstance().NotifyOnFilesUpdated)
        {
            // With notifications turned off the counter is still cleared, so files don't pile up
            // into a large count if notifications are turned on later.
            this.ResetPendingCount();
            return;
        }

        var icon = ToolTipIcon.Info;
        var title = StringResources.NOTIFYICON_TEXT_SYNCHRONIZED;
        string desc;
        lock (this.mSyncRoot)
        {
            // Nothing new was downloaded, so the stopwatch is left alone and no notification goes
            // out.
            if (this.downloadedFiles == 0 || this.lastFileName == null) return;

            // Avoid to often notification, we should notify once in NotifyDelayMillis millis
            if (!this.watch.IsRunning)
            {
                this.watch.Start();
            }
            else if (this.watch.ElapsedMilliseconds < NotifyDelayMillis)
            {
                // A call inside the window returns without clearing downloadedFiles, so the count
                // carries over. For example, 2 files at 4 s are held back, and with 1 more at 12 s
                // the next notification reports 3 files.
                return;
            }
            this.watch.Restart();

            if (this.downloadedFiles > 1)
            {
                desc =
                    string.Format(StringResources.DOWNLOADED_N_FILES, this.downloadedFiles);
            }
            else
            {
                // The single-file message shows just the file name, shortened to 40 characters.
                var fileName = StringUtils.ShortenString(
                    Pri.LongPath.Path.GetFileName(this.lastFileName), 40);
                desc = string.Format(StringResources.DOWNLOADED_SINGLE_FILE,
                    fileName);
            }
            this.ResetPendingCount();
        }

        // Shown outside the lock, with ShowLatestFile passed as the notification's callback.
        RenleniaInteractor.Ui.AsyncShowNotification(icon, title, desc,
            this.ShowLatestFile, false);
    }

    public long TotalDownloadSize
    {
        get { return this.traff.totalDownloadSize; }
    }

    public long TotalUploadSize
    {
        get { return this.traff.totalUploadSize; }
    }

    public long TotalRealDownloadSize
    {
        get { return this.traff.totalRealDownloadSize; }
    }

    public long TotalRealUploadSize
    {
        get { return this.traff.totalRealUploadSize; }
    }

    public long TotalCompressedDownloadSize
    {
        get { return this.traff.totalCompressedDownloadSize; }
    }

    public long TotalLanDownloadSize
    {
        get { return this.traff.totalLanDownloadSize; }
    }

    public long TotalTrafficSaved
    {
        get
        {
            // LAN downloads add to the total but not to the real size, so they count as saved
            // traffic. For example, 1000 non-LAN bytes (600 real) plus 500 LAN bytes give 1500 −
            // 600 = 900 saved on the download side.
            return (this.TotalDownloadSize - this.TotalRealDownloadSize)
                   + (this.TotalUploadSize - this.TotalRealUploadSize);
        }
    }

    private TrafficHistory LoadTrafficHistory()
    {
        lock (this.mSyncRoot)
        {
            var traff = PropertyDAO.GetString(RenleniaDb.Instance, StringResources.SYNCHRONIZATION_SETTINGS, "js", null);
            if (traff == null)
            {
                // No stored entry yet means every total starts at zero.
                return new TrafficHistory();
            }
            return JsonUtils.DeserializeObject<TrafficHistory>(traff);
        }
    }

    public void SaveHistory()
    {
        lock (this.mSyncRoot)
        {
            // Overwrites the single stored JSON entry that LoadTrafficHistory reads on the next
            // start.
            PropertyDAO.Save(RenleniaDb.Instance, StringResources.SYNCHRONIZATION_SETTINGS, "js",
                JsonUtils.SerializeObject(this.traff));
        }
    }

    private void ShowLatestFile()
    {
        ShellHelper.OpenFileInExplorer(this.lastFileName, true);
    }

    /// <summary>
    /// OptOut serializes every public field under its own name, so renaming a field stops its
    /// stored value from loading.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    private class TrafficHistory
    {
        public long totalDownloadSize;
        public long totalUploadSize;
        public long totalRealDownloadSize;
        public long totalRealUploadSize;
        public long totalCompressedDownloadSize;
        public long totalLanDownloadSize;
    }
}
