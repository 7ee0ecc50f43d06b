/*
 * Opt-in JSON model for a namespace item with path, directory flag and size. IconPath is
 * JsonIgnore'd, so it is never written out and stays null after deserialization.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.Outlook
{
    /// <summary>
    /// 请勿用对象初始化器创建此对象
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NsItemInfo
    {
        [JsonProperty("nsPath")]
        public string NsPath { get; set; }

        [JsonProperty("isDir")]
        public bool IsDir { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonIgnore]
        public string IconPath { get; set; }
    }
}
