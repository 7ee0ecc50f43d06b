/*
 * Holds the one process-wide sync session: settings read from the preference store at
 * construction, runtime status flags, byte counters, per-path reference counts, and the command
 * queues, long-polling manager and transfer monitors that other code reaches through it. Callers
 * get it with GetInstance. Construction reads the endpoint, token and device name, and fails if
 * any of them is absent. Most mutable fields are guarded by the instance's own monitor, which the
 * command handoff in CurrentCommand also takes, while the byte counters use interlocked
 * operations. Swapping the current command updates upload reference counts and then pushes shell
 * change notifications for paths that are no longer referenced.
 */
using SolsaTec.Properties;
using System;
using System.Configuration;
using System.Diagnostics;
using Pri.LongPath;
using System.Collections.ObjectModel;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Commands;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.LongPolling;
using SolsaTec.Shared;
using Environment = System.Environment;

namespace App.Resources
{
  internal class SyncSession
  {
    /// <summary>
    /// Period in milliseconds passed to the speed meter when the session is created.
    /// </summary>
    private const int FLUSH_SYNC_MILLIS = 2000;

    private static readonly string PREFERENCE_CATEGORY = StringTable.DecodeString(41862);

    private static readonly string KEY_BASE_URL = StringTable.DecodeString(85823);

    private static readonly string KEY_AUTH_TOKEN = StringTable.DecodeString(85842);

    private static readonly string KEY_LAST_CHECKED_TIME = StringTable.DecodeString(172916);

    private static volatile bool shutdownRequested;

    private static readonly ILog LOG = LogManager
      .GetLogger(typeof (SyncSession));

    /// <summary>
    /// Lazy in publication-only mode is thread-safe and publishes a single session; a constructor
    /// exception is not cached, so a later access tries again.
    /// </summary>
    private static readonly Lazy<SyncSession> instance =
      new Lazy<SyncSession>(
        () => new SyncSession(), LazyThreadSafetyMode.PublicationOnly);

    /// <summary>
    /// Reports whether a session has been published without forcing construction, so callers can
    /// check it without triggering the preference reads in the constructor.
    /// </summary>
    public static bool IsInstanceCreated
    {
      get { return instance.IsValueCreated; }
    }

    public static SyncSession GetInstance()
    {
      return instance.Value;
    }

    public static void MarkShutdownRequested()
    {
      shutdownRequested = true;
    }

    /// <summary>
    /// Reads all settings in one pass. The three ReadString calls throw when their key is missing,
    /// so no session exists until those keys are stored.
    /// </summary>
    private SyncSession()
    {
      if (LOG.IsDebugEnabled) LOG.Debug("Constructing Context...");

      apiEndpoint = ReadString(KEY_BASE_URL);
      var encryptedToken = ReadString(KEY_AUTH_TOKEN);
      // The store holds the token encrypted; only the decrypted form is kept in the field and
      // returned by Token.
      token = EncryptedToken.Decrypt(encryptedToken);
      deviceName = ReadString("auth_username");
      pendingSetting = PropertyDAO.GetString(RenleniaDb.Instance,
        PREFERENCE_CATEGORY, "pref_userinfo_root", null);
      autoUpdate = PropertyDAO.GetBool(RenleniaDb.Instance,
        PREFERENCE_CATEGORY, "pref_highspeed_event_enabled", false);
      showNotifications = PropertyDAO.GetBool(RenleniaDb.Instance,
        PREFERENCE_CATEGORY, "pref_shell_integration", true);
      notifyChanges = PropertyDAO.GetBool(RenleniaDb.Instance,
        PREFERENCE_CATEGORY, "pref_shell_nswork_integration", true);
      useProxy = PropertyDAO.GetBool(RenleniaDb.Instance,
        PREFERENCE_CATEGORY, "pref_download_pclient", false);
      ShowHiddenFiles = PropertyDAO.GetBool(RenleniaDb.Instance,
        PREFERENCE_CATEGORY, "pref_auth_integration", true);
      // A missing or non-numeric "MirrorMax" app setting leaves MaxRetries at 3. int.TryParse
      // returns false for null, so an absent key takes the same path as bad text.
      if (
        !int.TryParse(ConfigurationManager.AppSettings["MirrorMax"], out maxRetries)) {
        maxRetries = 3;
      }
      launchAtStartup = PropertyDAO.GetBool(RenleniaDb.Instance, PREFERENCE_CATEGORY,
        "pref_autorun", false);
      lastCheckedTime = LoadLastCheckedTime();
    }

    /// <summary>
    /// Lookup for required settings: a null from the store counts as unset and raises
    /// PropertyNotSetException after a warning. The optional settings in the constructor pass a
    /// default to PropertyDAO instead.
    /// </summary>
    private string ReadString(string key)
    {
      string value = PropertyDAO.GetString(RenleniaDb.Instance, PREFERENCE_CATEGORY, key, null);
      if (value == null) {
        if (LOG.IsWarnEnabled)
          LOG.Warn("Property is not properly set: " + key);
        throw new PropertyNotSetException(key);
      }
      if (LOG.IsDebugEnabled) {
        LOG.Debug("Property [" + key +
                  "] is properly set.");
      }
      return value;
    }


    public bool IsPathInUploadSet(RenleniaPath path)
    {
      return uploadPaths.IsFullyAssociated(path);
    }

    public bool IsPathInDownloadSet(RenleniaPath path)
    {
      return downloadPaths.IsFullyAssociated(path);
    }

    public string ApiEndpoint {
      get { return apiEndpoint; }
    }

    public string Token {
      get { return token; }
    }

    public string DeviceName {
      get { return deviceName; }
    }

    public string UserUniqueId {
      get { return userUniqueId; }
      set { userUniqueId = value; }
    }

    /// <summary>
    /// Decrements the path's upload count and returns whatever the counter returns. The
    /// CurrentCommand setter treats a result of 0 as the last upload reference for that path going
    /// away.
    /// </summary>
    public int GetUploadCount(RenleniaPath path)
    {
      return uploadPaths.Decrement(path);
    }

    /// <summary>
    /// Increments the path's upload count. The CurrentCommand setter balances each increment with a
    /// GetUploadCount call when that command is replaced.
    /// </summary>
    public int TrackUploadPath(RenleniaPath path)
    {
      return uploadPaths.Increment(path);
    }

    public int GetDownloadCount(RenleniaPath path)
    {
      return downloadPaths.Decrement(path);
    }

    public int TrackDownloadPath(RenleniaPath path)
    {
      return downloadPaths.Increment(path);
    }

    public long TransferUploadCount {
      get { return speedMeter.WriteRate; }
    }

    public long TransferDownloadCount {
      get { return speedMeter.ReadRate; }
    }

    public void ResetUploadCounter()
    {
      speedMeter.Start();
    }

    public void ResetDownloadCounter()
    {
      speedMeter.Stop();
    }

    public int MaxRetries {
      get { return maxRetries; }
    }

    /// <summary>
    /// Passes the size to the transfer monitor's EstimateTimeLeft and returns its result unchanged.
    /// </summary>
    internal long ReserveTransferQuota(long size)
    {
      return transferMonitor.EstimateTimeLeft(size);
    }

    internal ICommand CurrentCommand {
      get { return transferMonitor.Command; }
      // Inside the lock, the outgoing command's upload count is decremented and the incoming one's
      // incremented before the swap, so the counts and the current command change together. Shell
      // notifications run after the lock is released, so file-system and shell calls do not hold
      // the session monitor.
      set {
        var finishedCommand = null as ICommand;
        lock (this) {
          ICommand currentCommand = transferMonitor.Command;
          if (currentCommand != null) {
            if (GetUploadCount(currentCommand.RenleniaPath) == 0)
              finishedCommand = currentCommand;
          }

          if (value != null) {
            TrackUploadPath(value.RenleniaPath);
          }

          transferMonitor.Command = value;
        }

        // The finished path refreshes its shell tree only when no upload or download still
        // references it and the XP new-item check did not claim it. For example, a folder still
        // carrying the localized new-folder name and created 10 seconds ago makes
        // NotifyExplorerItemChange return true, which skips the refresh.
        if (finishedCommand != null && !IsPathInUploadSet(finishedCommand.RenleniaPath) &&
            !IsPathInDownloadSet(finishedCommand.RenleniaPath) &&
            !NotifyExplorerItemChange(finishedCommand.RenleniaPath)) {
          NotifyShellTreeChanged(finishedCommand.RenleniaPath);
        }

        if (value != null) {
          // On Windows XP and earlier nothing more happens. Elsewhere, a new command whose path
          // has lock info in its sandbox context refreshes the shell tree at once. A missing
          // context yields null through ?. and skips this.
          if (IsXpOS()) return;
          if (SandboxRegistry.Instance.FindContext(value.RenleniaPath.Sandbox)?.GetLockInfo(value.RenleniaPath) != null) {
            NotifyShellTreeChanged(value.RenleniaPath);
          }
        }
      }
    }

    private bool IsXpOS()
    {
      // Major version 5 covers Windows 2000, XP and Server 2003, so all three take the XP
      // branches.
      return osVersion.Version.Major <= 5 /*Windows XP is version 5.1*/;
    }

    /// <summary>
    /// Returns true only on XP-class systems, for an item that looks freshly created by Explorer: a
    /// directory whose name equals the localized new-folder name, or a file whose name starts with
    /// the new-file prefix. Creation time plus 30 seconds must still be later than now, so an item
    /// created 20 seconds ago passes and one created 31 seconds ago does not. Any exception from
    /// the file-system calls is logged at Info and yields false.
    /// </summary>
    private bool NotifyExplorerItemChange(RenleniaPath renleniaPath)
    {
      if (renleniaPath == null) return false;
      if (!IsXpOS()) return false; /*only xp will be notify*/
      try {
        String localPath = renleniaPath.ToAbsolutePath();
        var fileName = Path.GetFileName(localPath);
        if (Directory.Exists(localPath)) {
          if (!fileName.Equals(LocalizedResources.EXPLORER_NEW_FOLDER)) return false;
          DateTime creationTime = new DirectoryInfo(localPath).CreationTime;
          return creationTime.AddSeconds(30.0).CompareTo(DateTime.Now) > 0;
        }

        if (File.Exists(localPath)) {
          if (!fileName.StartsWith(LocalizedResources.EXPLORER_NEW_FILE_PREFIX)) return false;
          DateTime creationTime = new FileInfo(localPath).CreationTime;
          return creationTime.AddSeconds(30.0).CompareTo(DateTime.Now) > 0;
        }
      }
      catch (Exception ex) {
        LOG.Info("notify explorer failed", ex);
      }

      return false;
    }


    /// <summary>
    /// Notifies the shell for the path, then for each ancestor returned by GetParent, stopping when
    /// it returns null. A null path sends nothing.
    /// </summary>
    public void NotifyShellTreeChanged(RenleniaPath path)
    {
      RenleniaPath parent;
      for (; path != null; path = parent) {
        ShellHelper.NotifyShellItemChange(path);
        parent = path.GetParent();
      }
    }

    /// <summary>
    /// This and the flags below it read and write under the instance monitor, the same one the
    /// CurrentCommand setter takes, so no access overlaps that handoff.
    /// </summary>
    internal bool IsProcessing
    {
      get { lock (this) return isProcessing; }
      set {
        lock (this) isProcessing = value;
      }
    }

    public string LastError
    {
      get { lock (this) return lastError; }
      set { lock (this) lastError = value; }
    }

    public bool ShowHiddenFiles
    {
      get { lock (this) return showHiddenFiles; }
      set {
        lock (this) showHiddenFiles = value;
      }
    }

    public bool IsCompactView
    {
      get { lock (this) return isCompactView; }
      set {
        lock (this) isCompactView = value;
      }
    }

    public bool IsHiddenFlag
    {
      get { lock (this) return isHiddenFlag; }
      set {
        lock (this) isHiddenFlag = value;
      }
    }

    public bool IsPinned
    {
      get { lock (this) return isPinned; }
      set {
        lock (this) isPinned = value;
      }
    }

    public bool IsOnline
    {
      get { lock (this) return isOnline; }
      set {
        lock (this) isOnline = value;
      }
    }

    public bool IsMetered
    {
      get { lock (this) return isMetered; }
      set {
        lock (this) isMetered = value;
      }
    }

    public bool IsSyncing
    {
      get { lock (this) return isSyncing; }
      set {
        lock (this) isSyncing = value;
      }
    }

    internal bool IsPaused
    {
      get { lock (this) return isPaused; }
      set {
        lock (this) isPaused = value;
      }
    }

    public bool IsLocked
    {
      get { lock (this) return isLocked; }
      set {
        lock (this) isLocked = value;
      }
    }

    public bool IsReady
    {
      get { lock (this) return isReady; }
      set {
        lock (this) isReady = value;
      }
    }

    /// <summary>
    /// Interlocked.Read gives an atomic 64-bit read even in 32-bit processes, where a plain long
    /// read could tear against a concurrent Add.
    /// </summary>
    public long UploadedBytes
    {
      get { return System.Threading.Interlocked.Read(ref uploadedBytes); }
    }

    public long DownloadedBytes
    {
      get { return System.Threading.Interlocked.Read(ref downloadedBytes); }
    }

    /// <summary>
    /// Adds without taking the instance lock; a negative argument subtracts.
    /// </summary>
    public void AddUploadedBytes(long bytes)
    {
      Interlocked.Add(ref uploadedBytes, bytes);
    }

    public void AddDownloadedBytes(long bytes)
    {
      Interlocked.Add(ref downloadedBytes, bytes);
    }

    public bool AutoUpdate
    {
      get { lock (this) return autoUpdate; }
      set {
        lock (this) autoUpdate = value;
      }
    }


    public bool NotifyChanges
    {
      get { lock (this) return notifyChanges; }
      set {
        lock (this) notifyChanges = value;
      }
    }

    public string PendingSetting
    {
      get { lock (this) return pendingSetting; }
      // Compares and stores under the lock, then persists on a pool thread only when the value
      // changed: a non-null value is saved and null deletes the key. Null replacing null also
      // counts as a change, because the old value is null, so it queues a delete. Setting the same
      // string again queues nothing.
      set {
        var newValue = value;
        bool isDifferentAccount;
        lock (this) {
          isDifferentAccount = pendingSetting == null ||
                               !pendingSetting.Equals(newValue);
          pendingSetting = newValue;
        }
        if (isDifferentAccount) {
          ThreadPool.QueueUserWorkItem(o => {
            if (newValue
                != null) {
              PropertyDAO.Save(RenleniaDb.Instance,
                PREFERENCE_CATEGORY, "pref_userinfo_root", newValue);
            }
            else {
              PropertyDAO.Delete(RenleniaDb.Instance,
                PREFERENCE_CATEGORY, "pref_userinfo_root");
            }
          });
        }
      }
    }

    public bool LaunchAtStartup
    {
      get { lock (this) return launchAtStartup; }
      set {
        // Unlike PendingSetting, the save runs synchronously while the lock is held, and only when
        // the value actually changes.
        lock (this) {
          if (launchAtStartup != value) {
            launchAtStartup = value;
            PropertyDAO.Save(RenleniaDb.Instance, PREFERENCE_CATEGORY, "pref_autorun",
              value);
          }
        }
      }
    }

    public bool ShowNotifications
    {
      get { lock (this) return showNotifications; }
      set {
        lock (this) showNotifications = value;
      }
    }

    public bool TelemetryEnabled
    {
      get { lock (this) return telemetryEnabled; }
      set {
        lock (this) telemetryEnabled = value;
      }
    }

    public bool UseProxy
    {
      get { lock (this) return useProxy; }
      set {
        lock (this) useProxy = value;
      }
    }

    public long QuotaBytes
    {
      get { lock (this) return quotaBytes; }
      set {
        lock (this) quotaBytes = value;
      }
    }

    public string UserLocale
    {
      get { lock (this) return userLocale; }
      set {
        lock (this) userLocale = value;
      }
    }

    public bool AutoSync
    {
      get { lock (this) return autoSync; }
      set {
        lock (this) autoSync = value;
      }
    }

    public UpstreamCommandQueue UpstreamQueue {
      get { return upstreamQueue; }
    }

    public DownstreamCommandQueue DownstreamQueue {
      get { return downstreamQueue; }
    }

    public TrafficMonitor SyncStatus {
      get { return trafficMonitor; }
    }

    public DateTime LastCheckedTime {
      get { return lastCheckedTime; }
      // Only the short date string is persisted, so the time of day is dropped, and after a reload
      // the value reads back as midnight of that day. Assigning an equal value skips the write.
      set { SaveLastCheckedTime(ref lastCheckedTime, value); }
    }

    public void RegisterSandbox(NSSandboxContext sandboxContext)
    {
      longPollingManager.AddSandbox(sandboxContext);
    }

    public void UnregisterSandbox(NSSandboxContext sandboxContext)
    {
      longPollingManager.RemoveSandbox(sandboxContext);
    }

    public void StartLongPolling(string token,
      ReadOnlyCollection<NSSandboxContext> sandboxCtxs)
    {
      longPollingManager.Start(token, sandboxCtxs);
    }

    public bool IsServerConnectable(IPAddress address)
    {
      return longPollingManager.IsConnectable(address);
    }

    /// <summary>
    /// Sums upstream and downstream queue lengths over every context in the sandbox registry. An
    /// empty registry gives 0, and a long accumulator keeps the sum from overflowing int.
    /// </summary>
    public long PendingCommandCount {
      get {
        ReadOnlyCollection<NSSandboxContext> allSandboxes =
          SandboxRegistry.Instance.Contexts;

        long count = 0;
        foreach (NSSandboxContext context in allSandboxes) {
          count += context.UpstreamQ.Count + context.DownstreamQ.Count;
        }

        return count;
      }
    }

    /// <summary>
    /// check if the specified sandbox is binding now
    /// </summary>
    public bool IsCommandPendingFor(SandboxIdentifier identifier)
    {
      //if pending bind, return true
      // The queue matches a pending bind by the sandbox's info; the known sandboxes give it.
      var sandboxInfo = SandboxCache.Instance.Sandboxes.Find(s => s.ToIdentifier().Equals(identifier));
      // An identifier that the sandbox cache does not know skips this check. The method then
      // returns true only if the running command is a bind for that same identifier.
      if (sandboxInfo != null && DownstreamQueue.HasPendingBindCommand(sandboxInfo)) return true;
      //if binding, return true;
      ICommand currentCommand = CurrentCommand;
      if (currentCommand is DownstreamBindSandboxCommand) {
        if (((DownstreamBindSandboxCommand)currentCommand).SandboxInfo.ToIdentifier().Equals(identifier)) return true;
      }

      return false;
    }

    /// <summary>
    /// Encodes connectivity as 0 for offline, 1 for online and unmetered, and 2 for online and
    /// metered. IsOnline and IsMetered are read under separate lock acquisitions.
    /// </summary>
    public int OnlineState {
      get {
        if (IsOnline) {
          return IsMetered ? 2 : 1;
        }
        else {
          return 0;
        }
      }
    }

    /// <summary>
    /// A missing key falls back to the short-date text of DateTime.MinValue, which parses back to
    /// MinValue. Any stored text that does not parse also returns MinValue.
    /// </summary>
    private static DateTime LoadLastCheckedTime()
    {
      DateTime lastChecked;
      if (!DateTime.TryParse(PropertyDAO.GetString(RenleniaDb.Instance, PREFERENCE_CATEGORY,
            KEY_LAST_CHECKED_TIME, DateTime.MinValue.ToShortDateString()), out lastChecked)) {
        return DateTime.MinValue;
      }
      return lastChecked;
    }

    /// <summary>
    /// The backing field is passed by ref and updated only after the save call returns, so if
    /// saving throws, the in-memory value stays unchanged.
    /// </summary>
    private static void SaveLastCheckedTime(ref DateTime current, DateTime value)
    {
      if (current == value) return;
      PropertyDAO.Save(RenleniaDb.Instance, PREFERENCE_CATEGORY, KEY_LAST_CHECKED_TIME,
        value.ToShortDateString());
      current = value;
    }

    private readonly string apiEndpoint;

    private readonly string deviceName;

    private bool launchAtStartup;

    private readonly string token;

    private bool showHiddenFiles;

    private bool isProcessing;

    private bool isPaused;

    private bool isOnline;

    private bool isMetered;

    private bool isSyncing;

    private bool isLocked;

    private bool isReady;

    private string lastError;

    private bool isCompactView;

    private bool isHiddenFlag;

    private bool isPinned;


    private long uploadedBytes;

    private long downloadedBytes;

    private string pendingSetting;

    private bool autoUpdate;

    private bool notifyChanges;

    private bool telemetryEnabled;

    private bool useProxy;

    private bool showNotifications = true;

    /// <summary>
    /// Casting 5 to long first keeps the product in 64 bits: 5 × 1024³ = 5,368,709,120, which would
    /// overflow int (maximum 2,147,483,647).
    /// </summary>
    private long quotaBytes = (long)5 * 1024 * 1024 *
                              1024 /*5G*/;

    private bool autoSync = true;

    private string userLocale;

    private int maxRetries;

    /// <summary>
    /// Captured once per session and read by IsXpOS.
    /// </summary>
    private readonly OperatingSystem osVersion =
      Environment.OSVersion;

    /// <summary>
    /// Per-path counts raised by TrackUploadPath and lowered by GetUploadCount. IsPathInUploadSet
    /// queries them before a finished command's shell refresh.
    /// </summary>
    private readonly PathRefCounter uploadPaths =
      new PathRefCounter();

    /// <summary>
    /// Download counterpart, raised by TrackDownloadPath and lowered by GetDownloadCount, and
    /// checked by IsPathInDownloadSet in the same refresh decision.
    /// </summary>
    private readonly PathRefCounter downloadPaths =
      new PathRefCounter();

    private readonly LongPollingManager longPollingManager =
      new LongPollingManager();

    private readonly TransferMonitor transferMonitor =
      new TransferMonitor();

    /// <summary>
    /// Single meter behind both rate properties and both reset methods, built with the 2000 ms
    /// period.
    /// </summary>
    private readonly TransferSpeedMeter speedMeter =
      new TransferSpeedMeter(FLUSH_SYNC_MILLIS);

    private readonly UpstreamCommandQueue upstreamQueue =
      new UpstreamCommandQueue();

    private readonly DownstreamCommandQueue downstreamQueue =
      new DownstreamCommandQueue();

    private readonly TrafficMonitor trafficMonitor =
      new TrafficMonitor();

    private DateTime lastCheckedTime;

    private string userUniqueId;
  }
}
