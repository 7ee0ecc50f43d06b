/*
 * Opt-in JSON request built through its only constructor from a target namespace path, a local
 * absolute file path and an inbox flag. The file path key is "AbsPath" with a capital A, unlike
 * the other keys, so the receiver must match that spelling.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.Outlook
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ShareLinkRequestModel
    {
        [JsonProperty("targetPath")]
        public string TargetNsPath { get; set; }
        [JsonProperty("AbsPath")]
        public string FileAbsPath { get; set; }
        [JsonProperty("isInbox")]
        public bool IsInbox { get; set; }

        public ShareLinkRequestModel(string targetNsPath, string absPath, bool isInbox)
        {
            TargetNsPath = targetNsPath;
            FileAbsPath = absPath;
            IsInbox = isInbox;
        }
    }
}
