/*
 * Describes one locally edited file and saves it as a JSON manifest in the file's own directory,
 * so the set of tracked edits can be rebuilt from disk later. The main constructor prepares a new
 * edit, Write saves it, IsValid screens a loaded manifest, and DeleteAll removes the whole
 * directory together with the manifest.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Text;

namespace SolsaTec.WebEdit {
  public class WebEditFileInfo {
    public const String ManifestFileName = "manifest.json";

    [JsonProperty("localPath")]
    public string LocalPath {
      get; set;
    }

    [JsonProperty("lastSyncTimeUtcTicks")]
    public long LastSyncTimeUtcTicks {
      get; set;
    }

    [JsonProperty("info")]
    public WebEditInfoBean Info {
      get; set;
    }

    [JsonProperty("lockedOnServer")]
    public bool LockedOnServer {
      get; set;
    }

    /// <summary>
    /// Has no JSON name. The parameterless constructor leaves it false, while the main constructor
    /// sets it true.
    /// </summary>
    public bool ShouldLockOnServer {
      get; set;
    }

    public WebEditFileInfo(String localPath, long lastSyncTimeUtc,
        WebEditInfoBean info) {
      Preconditions.CheckArgument(!String.IsNullOrEmpty(localPath),
          "localPath is null or empty");
      Preconditions.CheckNotNull(info, "info is null");
      this.LocalPath = localPath;
      this.LastSyncTimeUtcTicks = lastSyncTimeUtc;
      this.Info = info;
      this.LockedOnServer = false;
      this.ShouldLockOnServer = true;
    }

    public WebEditFileInfo() {
    }

    public void Write() {
      String val = JsonUtils.SerializeObject(this);
      File.WriteAllText(Path.Combine(Path.GetDirectoryName(this.LocalPath),
          ManifestFileName), val, Encoding.UTF8);
    }

    /// <summary>
    /// A fresh instance from the main constructor gives true, since it is not locked and locking is
    /// wanted. Once LockedOnServer is set, it gives false.
    /// </summary>
    public bool ShouldLock() {
      return !LockedOnServer && ShouldLockOnServer;
    }

    public void DeleteAll() {
      // Deletes the parent directory of LocalPath recursively, so the manifest and any sibling
      // files go with it.
      DirectoryInfo d = new DirectoryInfo(Path.GetDirectoryName(this.LocalPath));
      if (d.Exists) {
        d.Delete(true);
      }
    }

    public bool IsValid() {
      if (String.IsNullOrEmpty(this.LocalPath)) {
        return false;
      }
      if (this.Info == null) {
        return false;
      }
      if (String.IsNullOrEmpty(this.Info.Url)) {
        return false;
      }
      if (String.IsNullOrEmpty(this.Info.Path)) {
        return false;
      }

      return true;
    }
  }
}
