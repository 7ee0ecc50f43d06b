/*
 * Json.NET form of a CapsOnPath, with the path stored as a string under "path" and the
 * capabilities under "caps". A legacy integer "permission" is still read from JSON but not
 * written, and ConvertPermToCaps can turn it into caps.
 */
namespace SolsaTec.Common
{
    using Newtonsoft.Json;
    using SyvoNor.Utils;
    using System;
    using Pri.LongPath;
    using NCPath;

    [JsonObject(MemberSerialization.OptOut)]
    public class CapsOnPathBean
    {
        [JsonConstructor]
        private CapsOnPathBean()
        {
        }

        public CapsOnPathBean(CapsOnPath perm) : this(perm.Path, perm.Caps) {}

        public CapsOnPathBean(RenleniaPath path, Shared.SandboxACL.Caps caps)
        {
            this.Path = path.ToRenleniaPath();
            this.Caps = caps;
        }

        [JsonProperty(PropertyName = "path")]
        public String Path{ get; set; }

        [JsonProperty(PropertyName = "caps")]
        public Shared.SandboxACL.Caps Caps{ get; set; }

        [JsonProperty(PropertyName = "permission")]
        [Obsolete]
        public int Permission{ get; set; }

        [Obsolete]
        public void ConvertPermToCaps(){
            this.Caps = Shared.SandboxACL.ConvertPermToCaps(this.Permission);
        }

        /// <summary>
        /// Json.NET calls this through its ShouldSerialize naming convention, and returning false
        /// keeps "permission" out of the output.
        /// </summary>
        public bool ShouldSerializePermission(){
            return false;
        }
    }
}
