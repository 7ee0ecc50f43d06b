/*
 * Json.NET classes for a move reply: a list of results, each carrying a version, a path and a
 * deleted flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers
{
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
        /// Stays null if the JSON has no responses key.
        /// </summary>
        public List<MoveDirResult> responses;
    }
}
