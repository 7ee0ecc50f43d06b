/*
 * Base model for a mail item's upload state, with only JsonProperty members written to JSON. Each
 * item has a folder named by the MD5 hash of its EntryId, and WriteToFile saves the item as UTF-8
 * JSON there. UploadProgress is guarded by a lock because the upload thread updates it.
 */
using Renlenia.Common.Helpers;
using Renlenia.Common.Models.Outlook;
using SolsaTec.Helpers;
using Newtonsoft.Json;
using SyvoNor.Utils;
using Pri.LongPath;
using System.Collections.Generic;
using System.Text;

namespace SolsaTec.OutlookAddIn
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class MailItemInfoBase
    {
        public const string MailItemJsonFileName = ("mailItem.json");
        /// <summary>
        /// Guards only _uploadProgress; the other properties are unsynchronized.
        /// </summary>
        private readonly object _syncRoot = new object();
        private string _mailItemDirPath;
        protected MailItemInfoBase()
        {
        }
        public void WriteToFile()
        {
            // Writes the private _uploadProgress too, because it carries JsonProperty under opt-in
            // serialization.
            var serialized = JsonUtils.SerializeObject(this);
            File.WriteAllText(Path.Combine(MailItemDirPath, Downstream.StringPool.GetString(47591)), serialized, Encoding.UTF8);
        }
        [JsonProperty("entryId")]
        public string EntryId { get; set; }
        [JsonProperty("attachments")]
        public List<AttachmentInfo> Attachments { get; set; }
        [JsonProperty("uploadProgress")]
        private int _uploadProgress;
        public int UploadProgress
        {
            get
            {
                lock(_syncRoot)
                {
                    return _uploadProgress;
                }
            }
            set
            {
                lock(_syncRoot)
                {
                    _uploadProgress = value;
                }
            }
        }
        [JsonProperty("isUploadCompleted")]
        public bool IsUploadCompleted { get; set; }
        [JsonProperty("uploadDestPath")]
        public string UploadDestPath { get; set; }
        [JsonProperty("folderType")]
        public MailFolderType FolderType { get; set; }
        [JsonIgnore]
        public string MailItemDirPath
        {
            get
            {
                // Cached path is rebuilt when unset or when the folder was deleted, so reads
                // recreate a missing folder.
                if (string.IsNullOrEmpty(_mailItemDirPath) || !Directory.Exists(_mailItemDirPath))
                {
                    // Hashing EntryId gives the same folder for the same mail item on every run.
                    var md5 = HashAlgorithms.CalculateMd5HashString(EntryId);
                    _mailItemDirPath = Path.Combine(UserDataPathHelper.PATH_MAIL_ITEMS_DIR, md5);
                    if (!Directory.Exists(_mailItemDirPath))
                    {
                        var _ = Directory.CreateDirectory(_mailItemDirPath);
                    }
                }
                return _mailItemDirPath;
            }
        }
    }
}
