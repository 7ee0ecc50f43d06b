/*
 * Opt-in JSON model for one attachment: file name, size, local absolute path and share link.
 * IsAttached is excluded from JSON, so it lives only in process memory. It resets to false
 * whenever an instance is deserialized.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.Outlook
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AttachmentInfo
    {
        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// 本地附件的绝对路径
        /// </summary>
        [JsonProperty("localAbsPath")]
        public string LocalAbsPath { get; set; }

        /// <summary>
        /// 分享链接,此字段不为空时表示附件是云端中的文件
        /// </summary>
        [JsonProperty("sharelink")]
        public string ShareLink { get; set; }

        /// <summary>
        /// 标记此附件是否已插入到编辑器中
        /// </summary>
        [JsonIgnore]
        public bool IsAttached { get; set; }
    }
}
