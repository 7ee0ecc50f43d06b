/*
 * Runs a background loop that, every two seconds, works out a tray icon state from the sync
 * session and the network manager and builds a short status message for that state. It asks the
 * GUI to redraw the icon only when the state or the message has changed. While a transfer runs,
 * the message holds the direction, the file name, a speed averaged over the last five samples and
 * the remaining time, all kept within 63 characters. The speed average lives in static fields
 * shared by every instance and is reset whenever the state is Online. The constructor only
 * prepares the thread, so Start must be called before anything refreshes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SolsaTec.Connection;

using SyvoNor.Utils;
using Pri.LongPath;
using SolsaTec.Common;
using App.Resources;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.Helpers;

using StringUtils = SyvoNor.Utils.StringUtils;
namespace SolsaTec.GUI
{
  public class NotifyIconRefreshThread
  {
    public NotifyIconRefreshThread(RenleniaGUI renleniaGUI)
    {
      renleniaGUI_ = renleniaGUI;
      // The thread is a background thread, so its endless loop does not keep the process alive on
      // exit.
      refreshThread_ = new Thread(RefreshLoop) { IsBackground = true };
      GUIHelper.TrySetThreadCurrentUiCulture(refreshThread_, NsConfig.Instance.LanguageId);
      prevRefreshTime_ = new DateTime(0);
    }

    /// <summary>
    /// These hold a running sum and its samples so the average is updated in constant time. They
    /// are static, so every instance shares one window.
    /// </summary>
    private static Queue<long> AvgSpeedQueue = new Queue<long>();
    private static long AvgSpeedTotal = 0;

    /// <summary>
    /// Keeps a moving average over at most SWITCH_INTERVAL_SFAC samples, using integer division.
    /// For example, after samples 10, 20, 30, 40, 50 and 60, the queue holds 20 to 60, the total is
    /// 200 and the result is 40.
    /// </summary>
    private static long AddAndGetAvgSpeed(long bytesPerSeconds)
    {
      AvgSpeedQueue.Enqueue(bytesPerSeconds);
      AvgSpeedTotal += bytesPerSeconds;
      if (AvgSpeedQueue.Count > SWITCH_INTERVAL_SFAC)
        AvgSpeedTotal -= AvgSpeedQueue.Dequeue();
      return AvgSpeedTotal / AvgSpeedQueue.Count;
    }

    public void Start()
    {
      refreshThread_.Start();
    }

    private void RefreshLoop()
    {
      while (true)
      {
        CheckAndRefresh();
        Thread.Sleep(NOTIFY_ICON_REFRESH_CYCLE);
      }
    }

    private const int NOTIFY_ICON_REFRESH_CYCLE = 2000; //ms
    private const int SWITCH_INTERVAL_SFAC = 5;

    public static string RemainTimeString(long remaningSeconds)
    {
      // Anything at or above ten hours is shown as a fixed 10:59:59 rather than the real value.
      if (remaningSeconds >= TEN_HOURS_IN_SECONDS)
      {
        return String.Format(LocalizedResources.NOTIFY_ICON_MSG_REMAINING_HOURS, 10, 59, 59);
      }
      else if (remaningSeconds >= MIN_REMAIN_HOURS_IN_SECONDS)
      {
        // For 3725 seconds this gives 1 hour, then 2 minutes from the remaining 125 seconds, then
        // 5 seconds.
        long hours = remaningSeconds / MIN_REMAIN_HOURS_IN_SECONDS;
        long minutes = (remaningSeconds - (hours * MIN_REMAIN_HOURS_IN_SECONDS)) / MIN_REMAIN_MINUTES_IN_SECONDS;
        long seconds = remaningSeconds - (hours * MIN_REMAIN_HOURS_IN_SECONDS) - (minutes * MIN_REMAIN_MINUTES_IN_SECONDS);
        return String.Format(LocalizedResources.NOTIFY_ICON_MSG_REMAINING_HOURS, hours, minutes, seconds);
      }
      else if (remaningSeconds >= MIN_REMAIN_MINUTES_IN_SECONDS)
      {
        long minutes = remaningSeconds / MIN_REMAIN_MINUTES_IN_SECONDS;
        long seconds = remaningSeconds - (minutes * MIN_REMAIN_MINUTES_IN_SECONDS);

        return String.Format(LocalizedResources.NOTIFY_ICON_MSG_REMAINING_MINUTES, minutes, seconds);
      }
      else if (remaningSeconds > 0)
        return String.Format(LocalizedResources.NOTIFY_ICON_MSG_REMAINING_SECONDS, remaningSeconds);
      else
        return String.Empty;

    }

    private static string MinimalMessage(string filename, bool isUploading, long bytesPerSeconds, long remaningSeconds)
    {
      Preconditions.CheckArgument(bytesPerSeconds >= 0, LocalizedResources.ExceptionArgumentMustNotNegative, "bytesPerSeconds");
      Preconditions.CheckArgument(remaningSeconds >= 0, LocalizedResources.ExceptionArgumentMustNotNegative, "remaningSeconds");

      // A speed of zero means there is no speed to show yet, so only the analyzing prefix and as
      // much of the file name as fits are returned.
      if (bytesPerSeconds == 0)
      {
        return (LocalizedResources.ANALYZING + StringUtils.ShortenString(filename, NOTIFY_ICON_MSG_MAX_LENGTH - LocalizedResources.ANALYZING.Length));
      }

      string left = isUploading ? LocalizedResources.NOTIFY_ICON_MSG_UPLOADING : LocalizedResources.NOTIFY_ICON_MSG_DOWNLOADING;
      string right;
      const long KB = 1024;
      const long MB = 1048576;
      if (bytesPerSeconds < KB)
      {
        right = String.Format(LocalizedResources.NOTIFY_ICON_MSG_BYTES_PER_SECOND, bytesPerSeconds);
      }
      else if (bytesPerSeconds < MB)
      {
        // Integer division truncates, so 1536 bytes per second shows as 1 KB.
        right = String.Format(LocalizedResources.NOTIFY_ICON_MSG_KILOBYTES_PER_SECOND, (bytesPerSeconds / KB));
      }
      else
      {
        right = String.Format(LocalizedResources.NOTIFY_ICON_MSG_MEGABYTES_PER_SECONDS, (bytesPerSeconds / MB));
      }

      right += RemainTimeString(remaningSeconds);

      // When the direction, speed and time alone reach the 63-character limit, the speed and time
      // are dropped and the file name fills the space after the direction.
      if (left.Length + right.Length >= NOTIFY_ICON_MSG_MAX_LENGTH)
        return left + StringUtils.ShortenString(filename, (NOTIFY_ICON_MSG_MAX_LENGTH - left.Length));

      StringBuilder message = new StringBuilder(NOTIFY_ICON_MSG_MAX_LENGTH);

      message.Append(left);
      // The file name gets only the characters left over after the fixed left and right parts, so
      // the whole message stays within the limit.
      message.Append(StringUtils.ShortenString(filename, NOTIFY_ICON_MSG_MAX_LENGTH - left.Length - right.Length));
      return message.Append(right).ToString();
    }
    /// <summary>
    /// Reads the current speed for the direction of a download or upload command and feeds it into
    /// the shared average. The averaged value gives the remaining seconds through the session's
    /// ReserveTransferQuota. A folder listing with a target path, or any other command type,
    /// returns a plain text message without touching the average.
    /// </summary>
    private static string MinimalMessage(ICommand command)
    {
      string filename = Path.GetFileName(command.RenleniaPath.ToAbsolutePath());

      bool isUploading = true;
      long bytesPerSeconds = 0;
      long remainingSeconds = 0;

      if (command is DownstreamObjectCommand)
      {
        bytesPerSeconds = SyncSession.GetInstance().TransferDownloadCount;
        isUploading = false;
      }
      else if (command is UpstreamCommand)
      {
        bytesPerSeconds = SyncSession.GetInstance().TransferUploadCount;
        isUploading = true;
      }
      else if (command is SetPathCapsCommand)
      {
        string left = LocalizedResources.NOTIFY_ICON_MSG_LISTING_FOLDER;
        var folderPath = ((SetPathCapsCommand)command).TargetPath;
        if (folderPath != null)
        {
          return left + StringUtils.ShortenString(Path.GetFileName(folderPath.ToAbsolutePath()), NOTIFY_ICON_MSG_MAX_LENGTH - left.Length);
        }
      }
      else
      {
        return StringUtils.ShortenString(filename, NOTIFY_ICON_MSG_MAX_LENGTH);
      }

      bytesPerSeconds = AddAndGetAvgSpeed(bytesPerSeconds);

      // The quota call is skipped at zero speed, which leaves the remaining time at zero and
      // therefore empty.
      if (bytesPerSeconds > 0)
        remainingSeconds = SyncSession.GetInstance().ReserveTransferQuota(bytesPerSeconds);

      return MinimalMessage(filename, isUploading, bytesPerSeconds, remainingSeconds);
    }

    private void CheckAndRefresh()
    {
      var stat = GetNotifyStat();
      string msg = "";
      if (stat == NotifyIconStat.Syncing)
      {
        var command = SyncSession.GetInstance().CurrentCommand;
        if (command != null)
        {
          msg = MinimalMessage(command);
        }
      }
      else if (stat == NotifyIconStat.Online)
      {
        long lockFiles = SandboxRegistry.Instance.CountLockedFiles();
        if (lockFiles > 0)
        {
          msg = String.Format(LocalizedResources.SYNC_COMPLETED_LOCK_FILES_BE_SYNCED_LATER, lockFiles);
        }

        // Clearing the window on Online means the next transfer's average is not diluted by an
        // earlier one.
        AvgSpeedQueue.Clear();
        AvgSpeedTotal = 0;
      }
      else if (stat == NotifyIconStat.Error)
      {
        // In the Error state the message text comes from the session's UserLocale value, and it is
        // used only when non-empty.
        string error = SyncSession.GetInstance().UserLocale;
        if (!String.IsNullOrEmpty(error))
        {
          msg = error;
        }
      }

      DateTime now = DateTime.UtcNow;

      // This call also stores the new state and message, so the comparison on the next cycle is
      // made against this one.
      if (IfNeedRefresh(ref notifyIconStat_, ref notifyMessage_, stat, msg))
      {
        prevRefreshTime_ = now;
        renleniaGUI_.AsyncRefreshNotifyIcon(stat, msg);
      }
    }

    /// <summary>
    /// The checks run in a fixed order and the first true condition decides the state. Reordering
    /// them changes which state is shown when several conditions hold at once.
    /// </summary>
    public static NotifyIconStat GetNotifyStat()
    {
      NotifyIconStat stat;

      if (SyncSession.GetInstance().IsLocked)
      {
        stat = NotifyIconStat.Error;
      }
      else if (SyncSession.GetInstance().TelemetryEnabled)
      {
        stat = NotifyIconStat.Paused;
      }
      else if (SyncSession.GetInstance().IsProcessing)
      {
        stat = (SyncSession.GetInstance().IsOnline ? NotifyIconStat.Online : NotifyIconStat.Offline);
      }
      else if (SyncSession.GetInstance().IsPaused)
      {
        stat = NotifyIconStat.AuthFailed;
      }
      else if (!RenleniaNetManager.IsOnline)
      {
        stat = NotifyIconStat.Offline;
      }
      else if (SyncSession.GetInstance().AutoSync)
      {
        stat = NotifyIconStat.Syncing;
      }
      else
      {
        stat = NotifyIconStat.Online;
      }

      return stat;

    }

    /// <summary>
    /// A change of state always triggers a refresh. For the same state, only Online or Syncing
    /// refresh, and only when the message differs. Both ref values are overwritten in every case.
    /// newMsg must not be null because Equals is called on it.
    /// </summary>
    public static bool IfNeedRefresh(ref NotifyIconStat oldStat, ref string oldMsg, NotifyIconStat newStat, string newMsg)
    {
      bool ifNeedRefresh = true;
      if (newStat == oldStat)
      {
        ifNeedRefresh = (newStat == NotifyIconStat.Online || newStat == NotifyIconStat.Syncing) && !(newMsg.Equals(oldMsg));
      }

      oldStat = newStat;
      oldMsg = newMsg;

      return ifNeedRefresh;
    }


    /// <summary>
    /// Returns the state from the last refresh cycle. It is written on the refresh thread.
    /// </summary>
    public NotifyIconStat NotifyIconStat
    {
      get { return notifyIconStat_; }
    }

    public string NotifyMessage
    {
      get { return notifyMessage_; }
    }

    private readonly RenleniaGUI renleniaGUI_;
    private Thread refreshThread_;
    private DateTime prevRefreshTime_;
    private const int NOTIFY_ICON_MSG_MAX_LENGTH = 63;
    private const long NOTIFY_ICON_MSG_KILOBYTES = 1024L;
    private const long NOTIFY_ICON_MSG_MEGABYTES = 1048576L;
    private const long TEN_HOURS_IN_SECONDS = 36000L;
    private const long MIN_REMAIN_HOURS_IN_SECONDS = 3600L;
    private const long MIN_REMAIN_MINUTES_IN_SECONDS = 60L;
    private NotifyIconStat notifyIconStat_ = NotifyIconStat.None;
    private string notifyMessage_ = "";
  }
}
