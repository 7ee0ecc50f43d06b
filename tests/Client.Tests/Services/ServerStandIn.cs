using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Client.Tests.Services
{
    /// <summary>
    /// The server stand-in (stubs/Server, built beside these tests' slot) started on a free port of
    /// 127.0.0.1 for the tests that follow URLs the server hands out, stopped when disposed; or the one
    /// the signed-in client talks to. Calls made here play another device or the web site (sign-in,
    /// storing content), not the client.
    /// </summary>
    internal sealed class ServerStandIn : IDisposable
    {
        private readonly Process process;
        private readonly string token;

        public string BaseUrl { get; }

        /// <summary>The stand-in at <paramref name="baseUrl"/> (already running) with the account's session.</summary>
        public ServerStandIn(string baseUrl, string token)
        {
            BaseUrl = baseUrl;
            this.token = token;
        }

        public ServerStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("mono", "\"" + FindExe() + "\" --port=" + port)
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine(); // "Server stand-in listening on ..."
            token = (string)Call("/cmd/loginV2?userName=user@renlenia.example&password=password", null)["token"];
        }

        private static string FindExe()
        {
            var slot = Environment.GetEnvironmentVariable("BUILD_SLOT");
            var bin = string.IsNullOrEmpty(slot) ? "bin" : "bin." + slot;
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var exe = Path.Combine(dir.FullName, "stubs", "Server", bin, "Debug", "net48", "Server.exe");
                if (File.Exists(exe)) return exe;
            }
            throw new FileNotFoundException("stubs/Server is not built (dotnet build stubs/Server/Server.csproj)");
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

        public void Dispose()
        {
            if (process == null) return;
            try
            {
                process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
