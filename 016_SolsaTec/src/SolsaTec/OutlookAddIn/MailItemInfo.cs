using Renlenia.Common.Models.Outlook;
using App.Resources;
using Newtonsoft.Json;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using System.Collections.Generic;
using System.Text;

namespace SolsaTec.OutlookAddIn
{
    /// <summary>
    /// 表示邮件.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class MailItemInfo : MailItemInfoBase
    {
        /// <summary>
        /// Constructed by <see cref="JsonConvert.DeserializeObject(string)" />.
        /// </summary>
        public MailItemInfo()
        {
        }

        /// <summary>
        /// 获取该邮件所有附件的都大小 (bytes).
        /// </summary>
        [JsonIgnore]
        public long TotalSize
        {
            get
            {
                long total = 0;
                // Throws NullReferenceException if Attachments is null; UploadCurrentItem returns
                // before any progress report in that case.
                foreach (var attachment in Attachments)
                {
                    // Skipped attachments still count here, so progress can stay below 100 until
                    // UploadCurrentItem sets it.
                    total += attachment.Size;
                }
                return total;
            }
        }
    }

    /// <summary>
    /// 表示邮件.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class MailItemInfoBase
    {
        /// <summary>
        /// Json 文件名（在邮件缓存文件夹下）.
        /// </summary>
        public const string MailItemJsonFileName = "mailItem.json";

        /// <summary>
        /// The sync root.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// The mail item dir path.
        /// </summary>
        private string _mailItemDirPath;

        /// <summary>
        /// The Progress of Upload Attachments in Progress bar.
        /// </summary>
        [JsonProperty("uploadProgress")]
        private int _uploadProgress;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailItemInfoBase"/> class.
        /// Constructed by <see cref="JsonConvert.DeserializeObject(string)" />.
        /// </summary>
        protected MailItemInfoBase()
        {
        }

        /// <summary>
        /// 获取或设置邮件的 Entry ID.
        /// </summary>
        [JsonProperty("entryId")]
        public string EntryId { get; set; }

        /// <summary>
        /// 获取或设置该邮件的所有要上传的附件.
        /// </summary>
        [JsonProperty("attachments")]
        public List<AttachmentInfo> Attachments { get; set; }

        /// <summary>
        /// Gets or sets the Upload Progress.
        /// </summary>
        public int UploadProgress
        {
            get
            {
                // The lock lets the upload thread write the progress while another thread reads it
                // for the progress bar.
                lock (_syncRoot)
                {
                    return _uploadProgress;
                }
            }

            set
            {
                lock (_syncRoot)
                {
                    _uploadProgress = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is Upload is Completed or not.
        /// </summary>
        [JsonProperty("isUploadCompleted")]
        public bool IsUploadCompleted { get; set; }

        /// <summary>
        /// 获取或设置附件上传的目标路径.
        /// </summary>
        [JsonProperty("uploadDestPath")]
        public string UploadDestPath { get; set; }

        /// <summary>
        /// Gets or sets the 邮件的 Folder Type.
        /// </summary>
        [JsonProperty("folderType")]
        public MailFolderType FolderType { get; set; }

        /// <summary>
        /// 获取当前邮件缓存的文件夹.
        /// </summary>
        [JsonIgnore]
        public string MailItemDirPath
        {
            get
            {
                // 防止软件运行过程中缓存文件夹被意外删除
                if (string.IsNullOrEmpty(_mailItemDirPath) || !Directory.Exists(_mailItemDirPath))
                {
                    // The folder name is the MD5 hash of EntryId, so the same mail always maps to
                    // the same cache folder.
                    string hash = StringUtils.CalculateMd5Hash(EntryId);
                    _mailItemDirPath = Path.Combine(UserDataPathHelper.PATH_MAIL_ITEMS_DIR, hash);
                    // Directory.CreateDirectory does nothing if the folder already exists, so this
                    // check only saves a call.
                    if (!Directory.Exists(_mailItemDirPath))
                    {
                        var info = Directory.CreateDirectory(_mailItemDirPath);
                    }
                }
                // The path is cached, but the check above rebuilds and recreates it if the folder
                // was deleted while running.
                return _mailItemDirPath;
            }
        }

        /// <summary>
        /// 将当前 <see cref="MailItemInfo"/> 对象的 JSON 信息写入到文件.
        /// </summary>
        public void WriteToFile()
        {
            string jsonStr = JsonUtils.SerializeObject(this);
            // The JSON is written into the cache folder, which MailItemDirPath creates first if it
            // is missing.
            File.WriteAllText(Path.Combine(MailItemDirPath, StringTable.DecodeString(45857)), jsonStr, Encoding.UTF8);
        }
    }
}
