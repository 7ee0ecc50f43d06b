/*
 * Describes one file under web edit and persists it as manifest.json in the same folder as the
 * local file, so each edited file has its own folder. Write refreshes the manifest, DeleteAll
 * removes the whole folder, and IsValid checks manifests read back from disk.
 */
using SyvoNor.Utils;
using System.Text;
using Pri.LongPath;
using log4net;
using Newtonsoft.Json;

namespace SolsaTec.WebEdit
{
    public class WebEditFileInfo
    {
        /// <summary>
        /// A new entry starts unlocked with locking requested, so ShouldLock returns true until
        /// LockedOnServer is set.
        /// </summary>
        public WebEditFileInfo(string localPath, long lastSyncTimeUtc, WebEditInfoBean info) 
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(localPath));
            Preconditions.CheckNotNull(info);
            LocalPath = localPath;
            LastSyncTimeUtcTicks = lastSyncTimeUtc;
            Info = info;
            LockedOnServer = false;
            ShouldLockOnServer = true;
        }

        [JsonProperty("localPath")]
        public string LocalPath { get; set; }

        [JsonProperty("lastSyncTimeUtcTicks")]
        public long LastSyncTimeUtcTicks { get; set; }

        [JsonProperty("info")]
        public WebEditInfoBean Info { get; set; }

        [JsonProperty("lockedOnServer")]
        public bool LockedOnServer { get; set; }

        public bool ShouldLockOnServer { get; set; }

        public const string ManifestFileName = "manifest.json";

        /// <summary>
        /// Leaves all properties at their defaults, so objects built this way skip the
        /// constructor's checks; IsValid covers that case.
        /// </summary>
        public WebEditFileInfo() { }

        public void Write()
        {
            // It will keep manifest file up to date for other process.
            var json = JsonUtils.SerializeObject(this);
            // Overwrites the manifest beside the file; for C:\w\abc\doc.docx it writes
            // C:\w\abc\manifest.json.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(LocalPath), ManifestFileName), json, Encoding.UTF8);
        }

        public bool ShouldLock()
        {
            // After a successful server lock sets LockedOnServer to true, this returns false.
            // Clearing ShouldLockOnServer also stops locking.
            return !LockedOnServer && ShouldLockOnServer;
        }

        public void DeleteAll()
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(LocalPath));
            if (dir.Exists)
            {
                // Deletes recursively: the file, its manifest and everything else in that folder.
                dir.Delete(true);
            }
        }

        /// <summary>
        /// Rejects any entry missing the local path, Info, the URL or the server path.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(LocalPath))
            {
                return false;
            }
            if (Info == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Info.Url))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Info.Path))
            {
                return false;
            }
            return true;
        }
    }
}
