/*
 * Counts downloaded files and keeps the latest path under a lock, then turns them into at most one
 * tray balloon per ten seconds. NoteFileDownloaded feeds the counter, ShowNotifier reads and
 * resets it, and the balloon is requested after the lock is released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using log4net;
using SolsaTec.Common;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;

using SolsaTec.Properties;
namespace SolsaTec.Context
{
    public class DownloadHistory
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (DownloadHistory));

        /// <summary>
        /// Minimum gap between balloons: 10000 ms, or ten seconds.
        /// </summary>
        private const long NOTIFIER_SHOW_MILLS = 10000;
        private readonly Stopwatch stopWatch = new Stopwatch();
        private String lastFilePath;
        private Int32 numFilesDownloaded;

        public void NoteFileDownloaded(RenleniaPath nspath)
        {
            lock (this)
            {
                lastFilePath = nspath.ToAbsolutePath();
                numFilesDownloaded++;
            }
        }

        /// <summary>
        ///     Clear all recorded statistics.
        ///     This method will lock current object to keep thread safety.
        /// </summary>
        public void ClearStatistics()
        {
            lock (this)
            {
                numFilesDownloaded = 0;
            }
        }

        internal void ShowNotifier()
        {
            if (!RuntimeContext.GetContext().NotifyOnFilesUpdated)
            {
                // With notifications off, the count is reset but lastFilePath is kept, so a later
                // enabled call reports only files noted after this point.
                ClearStatistics();
                return;
            }
            ToolTipIcon icon = ToolTipIcon.Info;
            String title = Resources.NOTIFYICON_TEXT_SYNCHRONIZED;
            String message;
            EventHandler openFileOnClick;
            lock (this)
            {
                if (numFilesDownloaded == 0 || lastFilePath == null)
                {
                    return;
                }
                // The first call starts the clock and shows a balloon at once. Later calls within
                // the window return without clearing, so their files join the next balloon: three
                // notes inside the window give one message with a count of 3.
                if (!stopWatch.IsRunning)
                {
                    stopWatch.Start();
                }
                else if (stopWatch.ElapsedMilliseconds < NOTIFIER_SHOW_MILLS)
                {
                    return;
                }
                stopWatch.Restart();
                // The handler reads the lastFilePath field when clicked, not now, so a download
                // noted after this balloon changes which file opens.
                openFileOnClick = (sender, e) =>
                {
                    GAHelper.GetInstance()
                        .TrackEvent("Recently Updated", "Open Recently Updated File - Ballon Tip");
                    ShellHelper.OpenFileInExplorer(lastFilePath);
                };
                if (numFilesDownloaded > 1)
                {
                    message = string.Format(Resources.DOWNLOADED_N_FILES, numFilesDownloaded);
                }
                else
                {
                    message = string.Format(Resources.DOWNLOADED_SINGLE_FILE,
                        StringUtils.ShortenString(Path.GetFileName(lastFilePath), 40));
                }
                // Monitor locks are re-entrant, so calling ClearStatistics while already holding
                // this lock is allowed.
                ClearStatistics();
            }
            MainFormBridge.Call("AsyncShowBalloonMsg", icon, title, message, openFileOnClick);
        }
    }
}
