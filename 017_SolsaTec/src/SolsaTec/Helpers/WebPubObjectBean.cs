using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// 直接分享链接的对象属性
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class WebPubObjectBean
    {
        [JsonProperty]
        public long id;
        [JsonProperty]
        public long magic;
        [JsonProperty]
        public string path;
    }
}
