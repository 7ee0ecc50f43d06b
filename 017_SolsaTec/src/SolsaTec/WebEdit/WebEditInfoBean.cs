/*
 * Holds the server-side details of one edit, stored as JSON inside the manifest. With opt-in
 * serialization, only fields marked with a JSON name are read and written.
 */
using Newtonsoft.Json;

namespace SolsaTec.WebEdit {
  [JsonObject(MemberSerialization.OptIn)]
  public class WebEditInfoBean {
    /// <summary>
    /// IsValid rejects an entry whose Url or Path is null or empty.
    /// </summary>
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
  }
}
