using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers

{
    /// <summary>
    /// Opt-out: fields bind by their own names.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class MoveDirResult
    {
        public long version;
        public string path;
        public bool deleted;
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class MoveDirResponse
    {
        /// <summary>
        /// Null when the reply has no "responses" key.
        /// </summary>
        public List<MoveDirResult> responses;
    }
}
