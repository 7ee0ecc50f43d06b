using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Client.Tests.Services
{
    /// <summary>
    /// The server stand-in the signed-in client talks to (Engine/SignedInClient runs it). Calls made here
    /// play another device or the web site (storing content), not the client.
    /// </summary>
    internal sealed class ServerStandIn
    {
        private readonly string token;

        public string BaseUrl { get; }

        /// <summary>The stand-in at <paramref name="baseUrl"/> (already running) with the account's session.</summary>
        public ServerStandIn(string baseUrl, string token)
        {
            BaseUrl = baseUrl;
            this.token = token;
        }

        /// <summary>A call to the stand-in with the account's session; the JSON reply.</summary>
        public JToken Call(string pathAndQuery, byte[] body)
        {
            using (var web = new WebClient())
            {
                if (token != null) web.Headers[HttpRequestHeader.Authorization] = token;
                var reply = web.UploadData(BaseUrl + pathAndQuery, "POST", body ?? new byte[0]);
                return reply.Length == 0 ? null : JToken.Parse(Encoding.UTF8.GetString(reply));
            }
        }

        /// <summary>Stores a file (a new version if it exists) in the account's default sync folder; returns the folder's query (sndId, sndMagic).</summary>
        public string PutFile(string path, byte[] content)
        {
            var sandbox = Call("/cmd/getUserInfoV3", null)["sandboxes"][0];
            var query = "?sndId=" + ((long)sandbox["sandboxId"]).ToString("x") + "&sndMagic=" + ((long)sandbox["magic"]).ToString("x");
            var name = (string)Call("/cmd/storeFullObjectV1" + query + "&size=" + content.Length, content)["name"];
            var meta = new JObject { ["path"] = path, ["operation"] = "overwrite", ["objectType"] = "file", ["fullObject"] = name };
            Call("/cmd/writeObjectMetaV1" + query, Encoding.UTF8.GetBytes(meta.ToString()));
            return query;
        }
    }
}
