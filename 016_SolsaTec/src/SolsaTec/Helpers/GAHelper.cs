/*
 * Keeps one process-wide analytics tracker whose client ID persists across runs in a data file.
 * Unless in design mode, the private constructor reads the stored ID; when the ID is missing or is
 * not a valid GUID, a fresh GUID is used and saved back. Tracking methods forward to that tracker.
 */
using log4net;
using SolsaTec.GoogleAnalytics;
using SyvoNor.Utils;
using System;
using System.IO;

namespace SolsaTec.Helpers {
  internal class GAHelper {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(GAHelper));

    private static readonly string GA_DATA_FILENAME = "ga.data";
    private static readonly GAHelper instance = new GAHelper();
    private GATracker tracker;
    private bool isInitialized = false;

    private GAHelper() {
      if (BasicUtils.IsDesignMode())
        return;
      Init();
    }

    public static GAHelper GetInstance() {
      return instance;
    }

    private bool Init() {
      // True means no usable ID was read, so the generated one must be written for reuse on the
      // next run.
      bool isNewer = ReadDataFromLocal();
      if (isNewer) {
        SaveDataToLocal();
      }
      return isNewer;
    }

    private bool ReadDataFromLocal() {
      // Runs only once per instance; a second call fails this state check.
      Preconditions.CheckState(!isInitialized);
      string guid = null;
      try {
        var path = Path.Combine(DirectoryUtils.RENLENIA_DB_DIR, GA_DATA_FILENAME);
        var read = BasicUtils.GetStringFromDataFile(path);
        // The Guid constructor throws on text that is not a GUID, so control reaches the catch and
        // a new ID is made.
        var tempGuid = new Guid(read);
        guid = tempGuid.ToString();
      } catch (Exception ex) {
        log.Info("get ga id failed", ex);
      }
      bool isNewer = (guid == null);
      tracker = new GATracker(isNewer ? Guid.NewGuid().ToString() : guid);
      isInitialized = true;
      return isNewer;
    }

    private bool SaveDataToLocal() {
      Preconditions.CheckState(isInitialized);
      var guid = tracker.ClientID;
      var filename = Path.Combine(DirectoryUtils.RENLENIA_DB_DIR, GA_DATA_FILENAME);
      BasicUtils.SetStringInDataFile(filename, guid);
      return true;
    }

    public bool IsInitialized {
      get { return isInitialized; }
    }

    #region business

    public void TrackPageView(string name) {
      tracker.TrackView(name);
    }

    public void TrackEvent(string category, string action) {
      TrackEvent(category, action, null);
    }

    public void TrackEvent(string category, string action, string label) {
      // The shorter overloads default the label to null and the value to 0.
      TrackEvent(category, action, label, 0);
    }

    public void TrackEvent(string category, string action, string label, int value) {
      tracker.TrackEvent(category, action, label, value);
    }

    #endregion business
  }
}
