/*
 * Carries the server's description of one editable file or directory. Only the attributed fields
 * map to the listed JSON names, and the empty constructor lets Json.NET create it.
 */
using Newtonsoft.Json;
using System;

namespace SolsaTec.WebEdit
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WebEditInfoBean
    {
        [JsonProperty("url")]
        public string Url;
        [JsonProperty("unlockUrl")]
        public string UnlockUrl;
        [JsonProperty("lockUrl")]
        public string LockUrl;
        [JsonProperty("maxSize")]
        public long MaxSize;
        [JsonProperty("path")]
        public string Path;
        [JsonProperty("version")]
        public long Version;
        [JsonProperty("sandboxId")]
        public long SandboxId;
        [JsonProperty("sandboxMagic")]
        public long SandboxMagic;
        [JsonProperty("size")]
        public long Size;
        [JsonProperty("isDir")]
        public bool IsDir;
        public WebEditInfoBean()
        {
        }
    }
}
